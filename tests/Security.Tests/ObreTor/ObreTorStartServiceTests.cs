/*
 * Checks the StartService command. Without a service file it returns within a few seconds and
 * nothing answers at the chosen address. With one, it starts that executable and returns only once
 * the service answers. The test finds the started process by scanning /proc command lines and
 * kills every match in a finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using EOSPKILib;
using Security.Tests.Support;
using Xunit;

namespace Security.Tests.ObreTor
{
    public class ObreTorStartServiceTests
    {
        // Ids of the processes whose command line names the given file.
        private static int[] ProcessesOf(string file)
        {
            // Only numeric /proc entries are processes. One that ends or cannot be read during the
            // scan is skipped, and the match is a substring test on the NUL-separated command
            // line.
            return Directory.GetDirectories("/proc").Select(Path.GetFileName).Where(d => d.All(char.IsDigit)).Where(d =>
            {
                try { return File.ReadAllText("/proc/" + d + "/cmdline").Contains(file); }
                catch (IOException) { return false; }
                catch (UnauthorizedAccessException) { return false; }
            }).Select(int.Parse).ToArray();
        }

        [Fact]
        public void StartServiceRunsTheServiceFileAndWaitsUntilItAnswers()
        {
            // Port 0 makes the system pick a free port; the listener is stopped at once, so
            // nothing listens there until a service is started.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string server = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string bin = Path.GetDirectoryName(new Uri(typeof(ServiceFixture).Assembly.CodeBase).LocalPath);

            // No service file: nothing is started and nothing is waited for.
            using (var env = new ObreTorSettings(server: server))
            {
                var watch = Stopwatch.StartNew();
                ObreTorSettings.Main("StartService");
                Assert.True(watch.Elapsed.TotalSeconds < 3);
                Assert.Throws<COMException>(() => new PKIClass().Init("SERVER=\"" + server + "\";"));
            }

            // The stand-in service as the service file; it reads its port from the user's service settings.
            using (var env = new ObreTorSettings(serviceFile: "SERVICE", server: server))
            {
                // A private copy of the executable, so ProcessesOf matches and kills only the
                // process this test started.
                string exe = Path.Combine(Directory.CreateDirectory(Path.Combine(env.Dir, "svc")).FullName, "CryptoService.exe");
                File.Copy(Path.Combine(bin, "CryptoService.exe"), exe);
                File.WriteAllText(env.SettingsFile, File.ReadAllText(env.SettingsFile).Replace("service_file_path=\"SERVICE\"", "service_file_path=\"" + exe + "\""));
                File.WriteAllText(Path.Combine(env.Dir, "config", "CARMA", "BrirariaCryptoSvcConfig.ini"),
                    "[Service settings]\r\nEnableHttp=1\r\nHttpPort=" + server.Substring(server.LastIndexOf(':') + 1) + "\r\nEnablePipe=0\r\n", Encoding.Unicode);
                try
                {
                    ObreTorSettings.Main("StartService");
                    Assert.Single(ProcessesOf(exe));
                    Assert.Equal("DONE", new PKIClass().Init("SERVER=\"" + server + "\";"));
                }
                finally
                {
                    foreach (int id in ProcessesOf(exe))
                        using (var p = Process.GetProcessById(id)) { p.Kill(); p.WaitForExit(5000); }
                }
            }
        }
    }
}
