/*
 * Answers a modal dialog that the code under test opens, as a user would. Answer watches the open
 * forms on a background thread, and once the named form is visible it runs the answer on that
 * form's own thread. Find locates the controls the answer fills in and clicks. Answer must be
 * called before the call that shows the dialog, because that call blocks until the dialog closes.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace LorleMex.Tests
{
    /// <summary>Answers a dialog that the control opens, as a user would.</summary>
    public static class Dialogs
    {
        public static void Answer(string formName, Action<Form> answer)
        {
            // IsBackground means a poller that is still waiting does not hold the test process
            // open.
            new Thread(() =>
            {
                // It tries up to 200 times, 100 ms apart, so for about 20 seconds. If the form
                // never appears, the thread just ends.
                for (int i = 0; i < 200; i++)
                {
                    Thread.Sleep(100);
                    Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name == formName && f.Visible);
                    if (form != null)
                    {
                        // BeginInvoke queues the answer on the thread that owns the form. The
                        // poller then returns, so only the first matching form is answered.
                        form.BeginInvoke(new Action(() => answer(form)));
                        return;
                    }
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Searches depth-first in Controls order for the first control of type T whose Text equals
        /// text, or any such control when text is null. The parent itself is never tested, and null
        /// means no match.
        /// </summary>
        public static T Find<T>(Control parent, string text = null) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                if (child is T && (text == null || child.Text == text))
                    return (T)child;
                T found = Find<T>(child, text);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
