/*
 * Lays out software token cards for the PKCS#11 tests. LayOut clears the earlier tokens and reader
 * list in the folder named by LORLEMEX_TEST_CARD, then runs stubs/softhsm-card.sh once per token.
 * Afterwards it points SOFTHSM2_CONF and LORLEMEX_READERS into that folder. Token builds the
 * entries that LayOut takes.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace LorleMex.Tests
{
    /// <summary>Cards laid out by stubs/softhsm-card.sh in the folder test.sh names; one card set at a time.</summary>
    public static class TestCard
    {
        public const string Pin = "123456";
        public const string SoPin = "87654321";
        public const string Driver = "HiCOSPKCS11.dll";
        /// <summary>
        /// This is null when the variable is unset, and the Path.Combine calls in LayOut then
        /// throw.
        /// </summary>
        public static readonly string Folder = Environment.GetEnvironmentVariable("LORLEMEX_TEST_CARD");

        /// <summary>Lays out fresh tokens: each entry a token label, the PFX whose key and certificate it holds, and their ID.</summary>
        public static void LayOut(params Tuple<string, TestPki.Issued, string>[] objects)
        {
            if (Directory.Exists(Path.Combine(Folder, "tokens")))
                Directory.Delete(Path.Combine(Folder, "tokens"), true);
            // File.Delete does nothing when the file is absent.
            File.Delete(Path.Combine(Folder, "readers.txt"));
            foreach (var item in objects)
                Run(Folder, item.Item1, Pin, SoPin, item.Item2.PfxPath, TestPki.Password, item.Item3);
            Environment.SetEnvironmentVariable("SOFTHSM2_CONF", Path.Combine(Folder, "softhsm2.conf"));
            Environment.SetEnvironmentVariable("LORLEMEX_READERS", Path.Combine(Folder, "readers.txt"));
        }

        public static Tuple<string, TestPki.Issued, string> Token(string label, TestPki.Issued pfx, string id = "01")
        {
            return Tuple.Create(label, pfx, id);
        }

        private static void Run(params string[] args)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test's base folder to the first folder that holds
            // stubs/softhsm-card.sh.
            while (!File.Exists(Path.Combine(dir, "stubs", "softhsm-card.sh")))
                dir = Path.GetDirectoryName(dir);
            // Each argument is wrapped in double quotes, so paths with spaces stay whole.
            ProcessStartInfo start = new ProcessStartInfo("bash", "\"" + Path.Combine(dir, "stubs", "softhsm-card.sh") + "\" \"" + string.Join("\" \"", args) + "\"")
            {
                UseShellExecute = false,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(start))
            {
                // Reading all of stderr before waiting keeps the script from stalling on a full
                // pipe.
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                // A failing script stops the test with the script's own error text.
                if (process.ExitCode != 0)
                    throw new InvalidOperationException("softhsm-card.sh failed: " + error);
            }
        }
    }
}
