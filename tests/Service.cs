using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// LibreOffice converts one file at a time with one profile, and the jobs share global.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace evvetra.Tests
{
    /// <summary>
    /// Starts the stand-in server of stubs/HousingRecords with its data file and points the
    /// program at it through API_URL and QR_CODE_URL.
    /// </summary>
    public class Service : IDisposable
    {
        private readonly Process server;
        private readonly List<string> lines = new List<string>();

        public Service()
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "evvetra.slnx"))) root = Path.GetDirectoryName(root);
            string stub = Path.Combine(root, "stubs", "HousingRecords");

            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string prefix = "http://localhost:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();

            server = Process.Start(new ProcessStartInfo("dotnet", new[] { Path.Combine(stub, "bin", "Debug", "net10.0", "HousingRecords.dll"), prefix, Path.Combine(stub, "data.json") })
            {
                RedirectStandardOutput = true
            });
            var listening = new ManualResetEventSlim();
            server.OutputDataReceived += (sender, e) => { lock (lines) lines.Add(e.Data); listening.Set(); };
            server.BeginOutputReadLine();
            Assert.True(listening.Wait(TimeSpan.FromSeconds(30)), "the stand-in server did not start");

            Environment.SetEnvironmentVariable("API_URL", prefix);
            Environment.SetEnvironmentVariable("QR_CODE_URL", prefix.TrimEnd('/'));
        }

        /// <summary>
        /// Whether the server printed that notification, waiting a little for its output.
        /// </summary>
        public bool Notified(string line)
        {
            return SpinWait.SpinUntil(() => { lock (lines) return lines.Contains(line); }, 5000);
        }

        public void Dispose()
        {
            server.Kill();
            server.Dispose();
        }
    }

    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<Service>
    {
    }

    /// <summary>
    /// Where the jobs write, and what their PDFs hold.
    /// </summary>
    public static class Output
    {
        // Two folders above the program's own folder, as the generators climb.
        public static string Generated(params string[] names)
        {
            string root = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(typeof(Program).Assembly.Location)));
            return Path.Combine(root, "files", "generated", Path.Combine(names));
        }

        /// <summary>
        /// The PDF's text, or one page's (from 1), without the direction marks around Arabic.
        /// </summary>
        public static string Text(string pdf, int page = 0)
        {
            string range = page > 0 ? $"-f {page} -l {page} " : "";
            return new string(Run("pdftotext", $"{range}\"{pdf}\" -").Where(c => c < '\u202A' || c > '\u202E').ToArray());
        }

        public static int Pages(string pdf)
        {
            return Text(pdf).Split('\f').Length - 1;
        }

        public static int Images(string pdf)
        {
            return Run("pdfimages", $"-list \"{pdf}\"").Split('\n', StringSplitOptions.RemoveEmptyEntries).Length - 2;
        }

        private static string Run(string file, string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo(file, arguments) { RedirectStandardOutput = true }))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
