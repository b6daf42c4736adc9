/*
 * Runs the Cashless service program as a child dotnet process on a loopback port, with a per-run
 * temporary folder, key file and start balance. The static constructor prepares that folder,
 * points XDG_CONFIG_HOME at it, writes rtp-card.txt to the working directory and kills the child
 * on exit. Start blocks until the child reports it is listening, and Stop kills it. Test
 * parallelization is switched off for the assembly because every test shares this one process and
 * its static state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Cashless.Tests
{
    /// <summary>
    /// The Cashless service stand-in, run as a process on a free port of 127.0.0.1.
    /// </summary>
    internal static class Server
    {
        public const int StartBalance = 2000;
        public const string KeyPwd = "pos-secret";
        /// <summary>
        /// A new Guid makes the folder unique for each test run.
        /// </summary>
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "cashless-" + Guid.NewGuid());
        public static readonly string KeyFile = Path.Combine(Folder, "pos.p12");
        /// <summary>
        /// Fixed once per run, so a restarted service listens on the same port and Url stays valid.
        /// </summary>
        public static readonly int Port = FreePort();
        public static string Url { get { return "https://127.0.0.1:" + Port + "/"; } }
        private static Process _process;

        static Server()
        {
            // Child processes inherit this variable; EngineTests looks for the engine's database
            // under Folder/config.
            Directory.CreateDirectory(Path.Combine(Folder, "config"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Folder, "config"));
            File.WriteAllText("rtp-card.txt", "04A1B2C3D4E5F6 0102030405060708 AABB");
            // Kills the service when the test host exits, so no child outlives the run.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Stop();
        }

        /// <summary>
        /// Binding to port 0 makes the system pick a free port, which is read back and released.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static void Start()
        {
            // At most one process runs; a repeated Start is a no-op.
            if (_process != null) return;
            // The path of the service DLL comes from the assembly metadata keyed
            // "CashlessService"; First throws if that metadata is absent.
            string dll = typeof(Server).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "CashlessService").Value;
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            // The order must match what the program reads: DLL, port, start balance, key file,
            // password.
            foreach (string arg in new[] { dll, Port.ToString(), StartBalance.ToString(), KeyFile, KeyPwd })
                info.ArgumentList.Add(arg);
            _process = Process.Start(info);
            string line;
            // Discards output until a line containing "listening"; null means the child ended
            // first.
            while ((line = _process.StandardOutput.ReadLine()) != null && !line.Contains("listening"))
            {
            }
            if (line == null) throw new InvalidOperationException("Cashless service stand-in did not start");
            // Held in a local so the background reader keeps the stream after Stop sets _process
            // to null.
            System.IO.StreamReader output = _process.StandardOutput;
            // Keeps draining stdout so the child never blocks on a full output pipe.
            System.Threading.Tasks.Task.Run(() => output.ReadToEnd());
        }

        public static void Stop()
        {
            if (_process == null) return;
            _process.Kill();
            // Waiting for exit frees the port before a following Start.
            _process.WaitForExit();
            _process = null;
        }

        /// <summary>
        /// Each call makes a new key and overwrites other.p12; the service checks signatures
        /// against KeyFile, so this key's signatures fail.
        /// </summary>
        public static string OtherKeyFile()
        {
            using (RSA rsa = RSA.Create(2048))
            using (X509Certificate2 cert = new CertificateRequest("CN=other", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1)))
            {
                string path = Path.Combine(Folder, "other.p12");
                File.WriteAllBytes(path, cert.Export(X509ContentType.Pkcs12, KeyPwd));
                return path;
            }
        }
    }
}
