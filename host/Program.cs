// Example host: does the browser's part for the control. It creates one AtxClient, runs the lines
// "Method arg arg ..." of a script file (or standard input) against it in order, and prints each
// return value, the ref outputs, errorMessage and the public result fields the call set.
// An argument "$FIELD" passes the current value of that public field; quote an argument with spaces.
// A line "FIELD = value" sets that public field, as a page's script does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using LorleMex;

static class Program
{
    static int Main(string[] args)
    {
        AtxClient client = new AtxClient();
        // The first argument names the script file. With none, lines come from standard input, and
        // any further arguments are ignored.
        TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        // These public fields are compared before and after each call. The two message fields are
        // left out, so they are never listed as changed; errorMessage gets its own line below.
        FieldInfo[] fields = typeof(AtxClient).GetFields().Where(f => f.Name != "errorMessage" && f.Name != "kernelErrorMessage").ToArray();
        string line;
        while ((line = input.ReadLine()) != null)
        {
            // A double-quoted run becomes one word without its quotes, and any other run of
            // non-blanks becomes another: Open "a b" 3 gives Open, a b and 3.
            List<string> words = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Cast<Match>()
                .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();
            if (words.Count == 0 || words[0].StartsWith("#"))
                continue;
            Console.WriteLine("> " + line.Trim());
            // Only the exact three-word form with = second is an assignment, and only when the
            // first word names a public field. Otherwise the line falls through to method lookup,
            // with = as an argument.
            FieldInfo field = words.Count == 3 && words[1] == "=" ? typeof(AtxClient).GetField(words[0]) : null;
            if (field != null)
            {
                try
                {
                    field.SetValue(client, Convert(client, words[2], field.FieldType));
                    Console.WriteLine("  " + field.Name + " = " + Show(field.GetValue(client)));
                }
                catch (Exception e)
                {
                    Console.WriteLine("  " + e.Message);
                }
                continue;
            }
            // The first public method of that name fits when its required non-ref parameters are
            // no more than the given arguments, and its total parameters no fewer. So trailing ref
            // parameters may be left out: with (string s, ref int n), the line M x fits and n
            // starts at 0.
            MethodInfo method = typeof(AtxClient).GetMethods()
                .FirstOrDefault(m => m.Name == words[0] && m.GetParameters().Count(p => !p.IsOptional && !p.ParameterType.IsByRef) <= words.Count - 1
                                     && m.GetParameters().Length >= words.Count - 1);
            if (method == null)
            {
                Console.WriteLine("  no method " + words[0] + " taking " + (words.Count - 1) + " arguments");
                continue;
            }
            ParameterInfo[] parameters = method.GetParameters();
            object[] values = new object[parameters.Length];
            object[] before = fields.Select(f => f.GetValue(client)).ToArray();
            // Cleared before the call, so only a message set by this call is printed.
            client.errorMessage = "";
            object result;
            try
            {
                for (int i = 0; i < parameters.Length; i++)
                {
                    // A ref parameter is converted to its element type. Invoke writes the method's
                    // output back into values, which the loop below prints.
                    Type type = parameters[i].ParameterType.IsByRef ? parameters[i].ParameterType.GetElementType() : parameters[i].ParameterType;
                    if (i + 1 < words.Count)
                        values[i] = Convert(client, words[i + 1], type);
                    else if (parameters[i].IsOptional)
                        values[i] = parameters[i].DefaultValue;
                    else
                        values[i] = type.IsValueType ? Activator.CreateInstance(type) : (type == typeof(string) ? "" : null);
                }
                // Exceptions thrown inside the method arrive wrapped, so the handler prints the
                // inner one; conversion errors above arrive unwrapped.
                result = method.Invoke(client, values);
            }
            catch (Exception e)
            {
                Console.WriteLine("  " + (e.InnerException ?? e).Message);
                continue;
            }
            if (method.ReturnType != typeof(void))
                Console.WriteLine("  return = " + Show(result));
            for (int i = 0; i < parameters.Length; i++)
                if (parameters[i].ParameterType.IsByRef)
                    Console.WriteLine("  " + parameters[i].Name + " = " + Show(values[i]));
            if (client.errorMessage != "")
                Console.WriteLine("  errorMessage = " + client.errorMessage);
            for (int i = 0; i < fields.Length; i++)
            {
                object after = fields[i].GetValue(client);
                // Changes are found by comparing printed text, so an array replaced by one with
                // the same bytes is not reported.
                if (Show(after) != Show(before[i]))
                    Console.WriteLine("  " + fields[i].Name + " = " + Show(after));
            }
        }
        return 0;
    }

    /// <summary>
    /// $NAME returns that field's value unconverted, and an unknown name throws for the caller to
    /// print. A byte[] reads hex pairs, so 0aFF gives 0A FF, and an odd last digit is dropped.
    /// Object parameters get the word as it is; all others go through Convert.ChangeType.
    /// </summary>
    static object Convert(AtxClient client, string word, Type type)
    {
        if (word.StartsWith("$"))
            return typeof(AtxClient).GetField(word.Substring(1)).GetValue(client);
        if (type == typeof(byte[]))
            return Enumerable.Range(0, word.Length / 2).Select(i => System.Convert.ToByte(word.Substring(2 * i, 2), 16)).ToArray();
        if (type == typeof(object))
            return word;
        return System.Convert.ChangeType(word, type);
    }

    /// <summary>
    /// Byte arrays, and object arrays holding only bytes, print as hex without separators, so an
    /// empty object array prints as nothing. Other object arrays print in brackets, each item shown
    /// recursively.
    /// </summary>
    static string Show(object value)
    {
        if (value == null)
            return "null";
        if (value is byte[])
            return BitConverter.ToString((byte[])value).Replace("-", "");
        object[] items = value as object[];
        if (items != null)
        {
            if (items.All(x => x is byte))
                return BitConverter.ToString(items.Cast<byte>().ToArray()).Replace("-", "");
            return "[" + string.Join(", ", items.Select(Show)) + "]";
        }
        return value.ToString();
    }
}
