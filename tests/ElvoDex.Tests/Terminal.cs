using System;
using System.IO;
using System.Runtime.InteropServices;
using Zalmetix.DB.SQLite;

namespace ElvoDex.Tests
{
    /// <summary>
    /// The terminal stand-in's card file and what it printed: standard output is sent to a file once per process.
    /// </summary>
    internal static class Terminal
    {
        /// <summary>
        /// The GUID keeps parallel test processes from writing to the same file.
        /// </summary>
        private static readonly string OutputPath = Path.Combine(Path.GetTempPath(), "rtp-output-" + Guid.NewGuid() + ".txt");
        private static readonly FileStream Output;

        [DllImport("libc")]
        private static extern int dup2(int oldfd, int newfd);

        static Terminal()
        {
            string config = Path.Combine(Path.GetTempPath(), "elvodex-" + Guid.NewGuid());
            Directory.CreateDirectory(config);
            // The engine looks for its configuration under XDG_CONFIG_HOME, so pointing it at a
            // fresh temp folder keeps the user's own files untouched.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            // a payment queue left by an earlier run, which the engine opens as it is
            string queue = Path.Combine(config, "Payter", "Jaldanex");
            Directory.CreateDirectory(queue);
            // The table must exist before any engine opens the queue.
            new ZalmetixDbSqLite(Path.Combine(queue, "payter.db"), "<DB_PASSWORD>").QueryNoResult("CREATE TABLE transactions (uid INTEGER PRIMARY KEY AUTOINCREMENT, " +
                "txn_time timestamp, guid TEXT, status INTEGER, aid INTEGER, amount INTEGER, payment_entry BLOB)");
            // FileShare.ReadWrite lets Since open a second read handle while standard output keeps
            // writing.
            Output = new FileStream(OutputPath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
            // dup2 makes descriptor 1 point at this file, so native writes to standard output land
            // here. Doing it in the static constructor means it happens once per process.
            dup2((int)Output.SafeFileHandle.DangerousGetHandle(), 1);
        }

        public const string Card = "04A1B2C3D4E5F6 0102030405060708 AABB";

        /// <summary>Puts a card line (or CANCEL, or nothing) on the antenna.</summary>
        public static void Present(string line)
        {
            // The file is written relative to the current working directory.
            File.WriteAllText("rtp-card.txt", line);
        }

        public static long Mark()
        {
            // A mark is the file length in bytes, which Since uses as its starting offset.
            return new FileInfo(OutputPath).Length;
        }

        /// <summary>What the terminal printed since the mark.</summary>
        public static string Since(long mark)
        {
            using (var fs = new FileStream(OutputPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                fs.Position = mark;
                return new StreamReader(fs).ReadToEnd();
            }
        }
    }
}
