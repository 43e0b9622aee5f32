// Test fixture: runs the stand-in crypto service (stubs/CryptoService, standing in for BrirariaCryptoSvc) with mono
// on 127.0.0.1 and a unique named pipe, over a fresh store root holding test certificates made with the openssl CLI.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Xunit;

namespace Security.Tests.Support
{
    /// <summary>One test certificate: its CertId (Serial + Issuer, as PrineVia's CertInfo builds it) and its files.</summary>
    public sealed class TestCert
    {
        public string CertId { get; internal set; }   // Serial + Issuer
        public string Subject { get; internal set; }  // as X509Certificate2.Subject gives it
        public string CerPath { get; internal set; }  // DER certificate in WorkDir
        public string PfxPath { get; internal set; }  // PKCS#12 (-legacy) with key and PfxPassword in WorkDir; null for Root and Carol
    }

    /// <summary>
    /// Starts CryptoService.exe for one test class (IClassFixture&lt;ServiceFixture&gt;) or collection ("CryptoService").
    /// Stores: sscu/Root holds Root; sscu/My holds Alice and Bob with keys and Carol without a key; Dave is in no store.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        public const string PfxPassword = "test-pass";          // password of every TestCert.PfxPath
        public string HttpUrl { get; }                          // http://127.0.0.1:<port>
        public int HttpPort { get; }
        public string PipeName { get; }                         // lower case, unique per fixture
        public string PipeAddress => "pipe://localhost/" + PipeName;
        public string WorkDir { get; }                          // fresh temp folder, deleted on Dispose
        public string StoreRoot { get; }                        // WorkDir/stores: <location>/<name>/ with .cer and .pfx (empty password)
        public string SettingsFile { get; }                     // the UTF-16 service settings file the service was started with
        public TestCert Root { get; }                           // test root CA, in sscu/Root
        public TestCert Alice { get; }                          // issued by Root, with key in sscu/My
        public TestCert Bob { get; }                            // issued by Root, with key in sscu/My
        public TestCert Carol { get; }                          // issued by Root, .cer only in sscu/My
        public TestCert Dave { get; }                           // issued by Root, in no store (files in WorkDir only)
        public string Output { get { lock (output) return output.ToString(); } }  // the service's console so far

        readonly StringBuilder output = new StringBuilder();
        readonly Process process;

        public ServiceFixture()
        {
            WorkDir = Path.Combine(Path.GetTempPath(), "sectest-" + Guid.NewGuid().ToString("N").Substring(0, 12));
            StoreRoot = Path.Combine(WorkDir, "stores");
            var certDir = Directory.CreateDirectory(Path.Combine(WorkDir, "certs")).FullName;
            foreach (var file in Directory.GetFiles(CertCache.Value))
                File.Copy(file, Path.Combine(certDir, Path.GetFileName(file)));
            Root = Cert(certDir, "root", false);
            Alice = Cert(certDir, "alice", true);
            Bob = Cert(certDir, "bob", true);
            Carol = Cert(certDir, "carol", false);
            Dave = Cert(certDir, "dave", true);
            var my = Directory.CreateDirectory(Path.Combine(StoreRoot, "sscu", "My")).FullName;
            File.Copy(Root.CerPath, Path.Combine(Directory.CreateDirectory(Path.Combine(StoreRoot, "sscu", "Root")).FullName, "root.cer"));
            File.Copy(Path.Combine(certDir, "alice-nopass.pfx"), Path.Combine(my, "alice.pfx"));
            File.Copy(Path.Combine(certDir, "bob-nopass.pfx"), Path.Combine(my, "bob.pfx"));
            File.Copy(Carol.CerPath, Path.Combine(my, "carol.cer"));

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            HttpPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            HttpUrl = "http://127.0.0.1:" + HttpPort;
            PipeName = "sectest" + Guid.NewGuid().ToString("N").Substring(0, 12);
            SettingsFile = Path.Combine(WorkDir, "BrirariaCryptoSvcConfig.ini");
            File.WriteAllText(SettingsFile, "[Service settings]\r\nEnableHttp=1\r\nHttpPort=" + HttpPort + "\r\nEnablePipe=1\r\nPipeName=" + PipeName + "\r\n", Encoding.Unicode);

            // CodeBase, not Location: xunit may run a shadow copy of the test assembly.
            var exe = Path.Combine(Path.GetDirectoryName(new Uri(typeof(ServiceFixture).Assembly.CodeBase).LocalPath), "CryptoService.exe");
            var ready = new ManualResetEventSlim();
            process = new Process
            {
                StartInfo = new ProcessStartInfo("mono", $"\"{exe}\" \"{StoreRoot}\" \"{SettingsFile}\"")
                {
                    UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, CreateNoWindow = true,
                }
            };
            DataReceivedEventHandler collect = (s, e) =>
            {
                if (e.Data == null) return;
                lock (output) output.AppendLine(e.Data);
                if (e.Data == "READY") ready.Set();
            };
            process.OutputDataReceived += collect;
            process.ErrorDataReceived += collect;
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            for (int i = 0; i < 300 && !ready.Wait(100) && !process.HasExited; i++) { }
            if (!ready.IsSet || !Ping())
            {
                Dispose();
                throw new InvalidOperationException("CryptoService did not start:\n" + Output);
            }
        }

        // One PingService (mode 24) over HTTP.
        bool Ping()
        {
            var request = (HttpWebRequest)WebRequest.Create(HttpUrl);
            request.Method = "POST";
            request.ContentType = "application/json";
            var body = Encoding.UTF8.GetBytes("{\"mode\":24}");
            try
            {
                using (var s = request.GetRequestStream()) s.Write(body, 0, body.Length);
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                    return reader.ReadToEnd().Contains("\"errorCode\":0");
            }
            catch (WebException)
            {
                return false;
            }
        }

        static TestCert Cert(string dir, string name, bool withPfx)
        {
            var cer = Path.Combine(dir, name + ".cer");
            var cert = new X509Certificate2(cer);
            return new TestCert
            {
                CertId = cert.SerialNumber + cert.Issuer, Subject = cert.Subject, CerPath = cer,
                PfxPath = withPfx ? Path.Combine(dir, name + ".pfx") : null,
            };
        }

        // The certificate set, made once per test run in a temp folder (deleted when the run ends).
        static readonly Lazy<string> CertCache = new Lazy<string>(() =>
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sectest-certs-" + Process.GetCurrentProcess().Id)).FullName;
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { Directory.Delete(dir, true); } catch (IOException) { } };
            File.WriteAllText(Path.Combine(dir, "user.ext"), "basicConstraints=CA:FALSE\nkeyUsage=critical,digitalSignature,nonRepudiation,keyEncipherment,dataEncipherment\nextendedKeyUsage=emailProtection,clientAuth\n");
            OpenSsl(dir, "req -x509 -newkey rsa:2048 -nodes -keyout root.key -out root.pem -days 3650 -set_serial 0x1000 -subj \"/CN=Security Tests Root CA/O=Security Tests\" -addext basicConstraints=critical,CA:TRUE -addext keyUsage=critical,keyCertSign,cRLSign");
            OpenSsl(dir, "x509 -in root.pem -outform DER -out root.cer");
            var serial = 0x1001;
            foreach (var user in new[] { "alice", "bob", "carol", "dave" })
            {
                var cn = char.ToUpper(user[0]) + user.Substring(1);
                OpenSsl(dir, $"req -newkey rsa:2048 -nodes -keyout {user}.key -out {user}.csr -subj \"/CN={cn}/O=Security Tests/emailAddress={user}@example.test\"");
                OpenSsl(dir, $"x509 -req -in {user}.csr -CA root.pem -CAkey root.key -set_serial 0x{serial++:X} -days 3650 -extfile user.ext -out {user}.pem");
                OpenSsl(dir, $"x509 -in {user}.pem -outform DER -out {user}.cer");
                OpenSsl(dir, $"pkcs12 -export -legacy -in {user}.pem -inkey {user}.key -passout pass:{PfxPassword} -out {user}.pfx");
                OpenSsl(dir, $"pkcs12 -export -legacy -in {user}.pem -inkey {user}.key -passout pass: -out {user}-nopass.pfx");
            }
            return dir;
        });

        internal static void OpenSsl(string dir, string args)
        {
            var start = new ProcessStartInfo("openssl", args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
            using (var p = Process.Start(start))
            {
                var error = p.StandardError.ReadToEndAsync();
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new InvalidOperationException("openssl " + args + ": " + error.Result);
            }
        }

        public void Dispose()
        {
            try { if (!process.HasExited) { process.Kill(); process.WaitForExit(5000); } } catch (InvalidOperationException) { }
            process.Dispose();
            try { Directory.Delete(WorkDir, true); } catch (IOException) { }
            File.Delete(Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + PipeName));
        }
    }

    /// <summary>[Collection("CryptoService")] shares one service among test classes.</summary>
    [CollectionDefinition("CryptoService")]
    public sealed class ServiceCollection : ICollectionFixture<ServiceFixture> { }
}
