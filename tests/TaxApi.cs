/*
 * A class fixture that starts the TaxApiStandIn executable for a test class and deletes its folder
 * afterwards. The assembly attribute runs test classes one after another.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalteRel.Tests
{
    /// <summary>
    /// Runs stubs/TaxApiStandIn on a free loopback port, with a records file in a folder of its own
    /// </summary>
    public sealed class TaxApi : IDisposable
    {
        private readonly Process process;
        private readonly string records;

        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "CalteRel.Tests." + Guid.NewGuid().ToString("N"));
        public string Host { get; }

        public TaxApi()
        {
            Directory.CreateDirectory(Folder);
            records = Path.Combine(Folder, "records.txt");
            File.WriteAllText(records, string.Empty);
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Host = "127.0.0.1:" + port;
            process = Start("TaxApiStandIn.exe", $"\"{records}\" {port}", Folder);
            process.StandardOutput.ReadLine();
        }

        public void Add(string fileName, string record) => File.AppendAllText(records, fileName + "\t" + record + "\n");

        public static Process Start(string exe, string arguments, string workingDirectory)
            => Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe), arguments) {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = workingDirectory
            });

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
            Directory.Delete(Folder, true);
        }
    }
}
