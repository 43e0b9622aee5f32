/*
 * Exercises RalraNor.exe in two ways: in this process, where Program.Main is invoked by reflection
 * and its windows are driven by Gui.Run step lists, and as mono child processes for the
 * SaveToCommon and GenSSLCertificate keywords. Each test gets its own temp folder, which serves as
 * HOME and XDG_CONFIG_HOME, so the user settings file is written there. The constructor first runs
 * the setup script if the registry values file is missing, then records every file in the common
 * folder. Dispose deletes files added since then and writes back the recorded bytes. Each GUI step
 * returns false until the window or message box it needs has appeared.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace Security.Tests.RalraNor
{
    /// <summary>
    /// RalraNor.exe: the settings window (in this process, through Program.Main) and its second
    /// starts SaveToCommon / GenSSLCertificate (child processes). Needs the installer stand-in
    /// stubs/RalraNor/setup.sh (run here when the registry value is missing).
    /// </summary>
    public class RalraNorTests : IDisposable
    {
        /// <summary>
        /// Path of the program's assembly, handed to mono for the child-process runs.
        /// </summary>
        static readonly string Exe = typeof(global::RalraNor.SettingsForm).Assembly.Location;
        /// <summary>
        /// Found by walking up from the test output folder to the folder that holds Security.sln.
        /// </summary>
        static readonly string Stubs = Path.Combine(FindRoot(), "stubs", "RalraNor");
        /// <summary>
        /// Shared by every test and written by several of them, so Dispose has to put it back.
        /// </summary>
        static readonly string Common = "/usr/share/CARMA";
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh, unique folder.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "ralranor-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read before the constructor overrides the variable, so Dispose can restore the caller's
        /// value, including null.
        /// </summary>
        readonly string oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        // The common settings file and the TLS certificates as the test found them: put back on Dispose.
        readonly Dictionary<string, byte[]> commonFiles;

        public RalraNorTests()
        {
            // The registry root defaults to /etc/mono/registry when MONO_REGISTRY_PATH is unset,
            // and the script runs with its own folder as working directory.
            if (!File.Exists(Path.Combine(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") ?? "/etc/mono/registry", "LocalMachine/software/briraria/carma/values.xml")))
                Run("/bin/sh", Path.Combine(Stubs, "setup.sh"), Stubs);
            // Taken after setup, so files the script creates count as originals. GetFiles is not
            // recursive, so only top-level files are recorded.
            commonFiles = Directory.GetFiles(Common).ToDictionary(f => f, File.ReadAllBytes);
            Directory.CreateDirectory(dir);
            // Mono's ApplicationData is $XDG_CONFIG_HOME: the user settings file goes to the temp folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(dir, "config"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfig);
            Directory.Delete(dir, true);
            // Files a test created, such as certificates that did not exist before, are removed.
            // Files that existed are rewritten, which also brings back any a test deleted: a
            // server.cer deleted by the certificate test returns with its old bytes.
            foreach (string file in Directory.GetFiles(Common).Where(f => !commonFiles.ContainsKey(f)))
                File.Delete(file);
            foreach (var file in commonFiles)
                File.WriteAllBytes(file.Key, file.Value);
        }

        static string FindRoot()
        {
            string d = AppContext.BaseDirectory;
            // TrimEnd stops a trailing slash from making GetDirectoryName return the same folder:
            // "/r/t/bin/" becomes "/r/t/bin" and then "/r/t". Without a Security.sln anywhere, d
            // eventually becomes null and Path.Combine throws.
            while (!File.Exists(Path.Combine(d, "Security.sln")))
                d = Path.GetDirectoryName(d.TrimEnd('/'));
            return d;
        }

        /// <summary>
        /// The location where these tests write and read the user settings, under the redirected
        /// config folder.
        /// </summary>
        string UserFile => Path.Combine(dir, "config", "CARMA", "BrirariaCryptoSvcConfig.ini");

        static void WriteIni(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // UTF-16 little-endian with a byte-order mark; every assertion reads files back with
            // the same encoding.
            File.WriteAllText(path, text, Encoding.Unicode);
        }

        /// <summary>
        /// The non-public static Main gets args as its single array argument and runs on the
        /// calling thread, so Gui.Run's start blocks in the program's message loop. Thanks to
        /// params, Main() passes an empty array.
        /// </summary>
        static void Main(params string[] args)
        {
            typeof(global::RalraNor.SettingsForm).Assembly.GetType("RalraNor.Program")
                .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
        }

        /// <summary>
        /// The most recently opened SettingsForm, or null; steps poll this until it is non-null.
        /// </summary>
        static Form Window => Gui.Find<global::RalraNor.SettingsForm>();

        /// <summary>
        /// Fails the assertion when no control with that name exists at any depth.
        /// </summary>
        static T C<T>(string name) where T : Control => Gui.Control<T>(Window, name);

        // mono RalraNor.exe args in a working folder, with HOME and the config folder in the temp folder
        // (and the given registry folder).
        (int code, string output) Run(string file, string args, string workDir, string registry = null)
        {
            // Output is redirected so the certificate test can read what the child printed.
            var info = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = workDir };
            info.EnvironmentVariables["HOME"] = dir;
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(dir, "config");
            // When null, the inherited registry path is kept; a path to a folder without the
            // values file gives a run with no installer value.
            if (registry != null)
                info.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            using (var p = Process.Start(info))
            {
                // Reading all output before WaitForExit keeps a child that fills the pipe from
                // blocking forever.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return (p.ExitCode, output);
            }
        }

        [Fact]
        public void WindowShowsUserFileAndSavesChangedValueAndListEntry()
        {
            // Written as UTF-16 with CRLF line endings; the CDP list section stores its entries
            // under index keys starting at 0.
            WriteIni(UserFile, "[Service settings]\r\nLogFile=svc.log\r\nHttpPort=9090\r\nEnableHttps=1\r\nTSPUrl=http://127.0.0.1/tsp?a=1\r\n\r\n[Custom CDP list]\r\n0=http://127.0.0.1/a.crl\r\n");
            Gui.Run(() => Main(), () =>
            {
                // Returning false makes Gui.Run try this step again on a later tick.
                if (Window == null) return false;
                Assert.Equal("svc.log", C<TextBox>("textBoxLogFile").Text);
                Assert.Equal("http://127.0.0.1/tsp?a=1", C<TextBox>("textBoxTSPUrl").Text);
                Assert.True(C<CheckBox>("checkBoxEnableHttps").Checked);
                Assert.Equal(new object[] { "http://127.0.0.1/a.crl" }, C<ListBox>("listBoxCustomCDP").Items.Cast<object>());
                // Two changes are made before saving, a port and an extension list entry, and the
                // second run checks that both persisted.
                C<NumericUpDown>("numericUpDownHttpPort").Value = 9191;
                C<TextBox>("textBoxNewExtension").Text = "ext.dll";
                Gui.Click(Window, "buttonAddExtension");
                Gui.Click(Window, "buttonSave");
                // Closing the window ends the program's message loop, so start() returns and
                // Gui.Run finishes.
                Window.Close();
                return true;
            });
            // Checked on disk between the two runs, not only through the reopened window.
            Assert.Contains("HttpPort=9191", File.ReadAllText(UserFile, Encoding.Unicode));
            Gui.Run(() => Main(), () =>
            {
                if (Window == null) return false;
                Assert.Equal(9191, C<NumericUpDown>("numericUpDownHttpPort").Value);
                Assert.Equal(new object[] { "ext.dll" }, C<ListBox>("listBoxExtensions").Items.Cast<object>());
                Window.Close();
                return true;
            });
        }

        [Fact]
        public void SaveToCommonWritesCommonFileFromTempFileAndTheButtonDoesTheSame()
        {
            string commonFile = Path.Combine(Common, "BrirariaCryptoSvcConfig.ini");
            string temp = Path.Combine(dir, "temp.ini");
            WriteIni(temp, "[Service settings]\r\nPipeName=pipe-from-temp\r\n");
            // The quotes keep the path as a single argument.
            var r = Run("mono", $"\"{Exe}\" SaveToCommon \"{temp}\"", dir);
            Assert.Equal(0, r.code);
            Assert.Contains("PipeName=pipe-from-temp", File.ReadAllText(commonFile, Encoding.Unicode));
            // The same without the installer's registry value.
            WriteIni(temp, "[Service settings]\r\nPipeName=pipe-without-install\r\n");
            // A registry folder under the temp folder that holds no values; the same common file
            // must still be written.
            r = Run("mono", $"\"{Exe}\" SaveToCommon \"{temp}\"", dir, Path.Combine(dir, "registry"));
            Assert.Equal(0, r.code);
            Assert.Contains("PipeName=pipe-without-install", File.ReadAllText(commonFile, Encoding.Unicode));

            WriteIni(UserFile, "[Service settings]\r\nPipeName=pipe-from-window\r\n");
            // Press is used because the button opens a modal message box. The last step uses
            // Gui.Close, which keeps returning false until the close is accepted after that box.
            Gui.Run(() => Main(),
                () => { if (Window == null) return false; Press(Window, "buttonSaveAsCommon"); return true; },
                () => { if (Gui.MessageText() == null) return false; Assert.Equal("Общие настройки сохранены.", Gui.MessageText()); Gui.Answer(DialogResult.OK); return true; },
                () => Gui.Close(Window));
            Assert.Contains("PipeName=pipe-from-window", File.ReadAllText(commonFile, Encoding.Unicode));
        }

        [Fact]
        public void GenSSLCertificateLeavesCertificatesInCarmaFolderAndInvalidDomainExitsWithOne()
        {
            // The working folder holds the stand-ins gnutls\win64-build\bin\certtool.exe and explorer.exe.
            string bin = Path.Combine(dir, "gnutls", "win64-build", "bin");
            Directory.CreateDirectory(bin);
            // The child runs with dir as its working folder, so these copies are placed under it.
            File.Copy(Path.Combine(Stubs, "gnutls", "win64-build", "bin", "certtool.exe"), Path.Combine(bin, "certtool.exe"));
            File.Copy(Path.Combine(Stubs, "explorer.exe"), Path.Combine(dir, "explorer.exe"));
            string[] names = { "root.cer", "server.cer", "server.pem" };
            // Deleted first, so the later existence checks prove the files were generated.
            foreach (string n in names)
                File.Delete(Path.Combine(Common, n));

            // The domain list is separated by semicolons; one invalid name must give exit code 1
            // with nothing written.
            var bad = Run("mono", $"\"{Exe}\" GenSSLCertificate \"host.local;bad_name\"", dir);
            Assert.Equal(1, bad.code);
            // GetFiles is not recursive, so this checks only that no files were left at the top of
            // the gnutls folder; the bin subfolder does not count.
            Assert.Empty(Directory.GetFiles(Path.Combine(dir, "gnutls")));
            Assert.False(File.Exists(Path.Combine(Common, "server.cer")));

            var r = Run("mono", $"\"{Exe}\" GenSSLCertificate \"host.local;127.0.0.1\"", dir);
            Assert.Equal(0, r.code);
            // The copied explorer.exe prints its argument, which shows the program opening the
            // server certificate.
            Assert.Contains("explorer.exe: " + Path.Combine(Common, "server.cer"), r.output);
            Assert.All(names, n => Assert.True(File.Exists(Path.Combine(Common, n)), n));
            Assert.Empty(Directory.GetFiles(Path.Combine(dir, "gnutls")));
            var cert = new X509Certificate2(Path.Combine(Common, "server.cer"));
            // First throws when the certificate has no extension with this OID; its formatted text
            // must list host.local as a DNS name.
            var san = cert.Extensions.Cast<X509Extension>().First(e => e.Oid.Value == "2.5.29.17");
            Assert.Contains("DNS Name=host.local", new AsnEncodedData(san.Oid, san.RawData).Format(true));
            // The server certificate is issued by root.cer.
            var chain = new X509Chain();
            // root.cer is in no trusted store, so revocation checks are turned off and an unknown
            // root is allowed. ExtraStore supplies root.cer so Build can link the server
            // certificate to it.
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
            chain.ChainPolicy.ExtraStore.Add(new X509Certificate2(Path.Combine(Common, "root.cer")));
            Assert.True(chain.Build(cert), string.Join(", ", chain.ChainStatus.Select(s => s.Status)));

            // The window shows the domains one per line, and its button makes a new certificate for them.
            string current = Environment.CurrentDirectory;
            // Generation now runs inside this process, so the process-wide current folder must
            // point at the copies; the finally block restores it even when a step fails.
            Environment.CurrentDirectory = dir;
            try
            {
                Gui.Run(() => Main(), () =>
                {
                    if (Window == null) return false;
                    var box = C<TextBox>("textBoxHostNameTLS");
                    Assert.True(box.Multiline);
                    // The two domains from the successful command-line run appear one per line and
                    // must still be there after the button is pressed.
                    Assert.Equal(new[] { "host.local", "127.0.0.1" }, box.Lines);
                    Gui.Click(Window, "btnGenSSLCertificate");
                    Assert.Equal(new[] { "host.local", "127.0.0.1" }, box.Lines);
                    Window.Close();
                    return true;
                });
            }
            finally
            {
                Environment.CurrentDirectory = current;
            }
            // A different thumbprint proves the button wrote a new server.cer.
            Assert.NotEqual(cert.Thumbprint, new X509Certificate2(Path.Combine(Common, "server.cer")).Thumbprint);
        }

        [Fact]
        public void KeywordWithoutValueExitsWithOne()
        {
            try
            {
                foreach (string keyword in new[] { "SaveToCommon", "GenSSLCertificate" })
                {
                    // Reset before each keyword, so a 1 left over from the first keyword cannot
                    // satisfy the second check.
                    Environment.ExitCode = 0;
                    Main(keyword);
                    Assert.Equal(1, Environment.ExitCode);
                }
            }
            finally
            {
                // Restored so the test host does not exit with code 1.
                Environment.ExitCode = 0;
            }
        }

        // Presses a button that opens a modal window after this timer step has returned (a modal loop
        // started inside the step would stop the step timer).
        static void Press(Control parent, string name)
        {
            // The click is queued on the parent's thread and runs after the tick returns, and its
            // modal loop keeps handling later ticks, because Gui.Run clears its posted flag at the
            // end of each tick.
            parent.BeginInvoke(new Action(() => Gui.Click(parent, name)));
        }

        [Fact]
        public void CdpDialogPutsEnteredUrlAndChosenCrlFileInCdpList()
        {
            string crl = Path.Combine(dir, "list.crl");
            // An empty file is enough, since only the name and extension are under test.
            File.WriteAllText(crl, "");
            Gui.Run(() => Main(),
                () => { if (Window == null) return false; Press(Window, "buttonAddCDP"); return true; },
                () => { var f = Gui.Find("SelectCDPTypeForm"); if (f == null) return false; Press(f, "buttonEnterURL"); return true; },
                () =>
                {
                    var f = Gui.Find<global::RalraNor.URLForm>(); if (f == null) return false;
                    Gui.Control<TextBox>(f, "textBoxURL").Text = "http://127.0.0.1/x.crl";
                    Gui.Click(f, "buttonOK");
                    return true;
                },
                () => { if (Gui.Find("SelectCDPTypeForm") != null || C<ListBox>("listBoxCustomCDP").Items.Count == 0) return false; Press(Window, "buttonAddCDP"); return true; },
                () => { var f = Gui.Find("SelectCDPTypeForm"); if (f == null) return false; Press(f, "buttonChooseFile"); return true; },
                Gui.FileDialog("Выберите файл CRL:", "", crl),
                () =>
                {
                    if (Gui.Find("SelectCDPTypeForm") != null) return false;
                    Assert.Equal(new object[] { "http://127.0.0.1/x.crl", "file://" + crl }, C<ListBox>("listBoxCustomCDP").Items.Cast<object>());
                    Window.Close();
                    return true;
                });
        }

        [Fact]
        public void CdpDialogCancelledUrlAndNonCrlFileAddNothing()
        {
            string txt = Path.Combine(dir, "list.txt");
            // Its .txt extension is what triggers the error message checked below.
            File.WriteAllText(txt, "");
            Gui.Run(() => Main(),
                () => { if (Window == null) return false; Press(Window, "buttonAddCDP"); return true; },
                () => { var f = Gui.Find("SelectCDPTypeForm"); if (f == null) return false; Press(f, "buttonEnterURL"); return true; },
                () => { var f = Gui.Find<global::RalraNor.URLForm>(); if (f == null) return false; Gui.Click(f, "buttonCancel"); return true; },
                // An empty URL keeps the type form open; its file button is tried with a file that is no .crl.
                () => { var f = Gui.Find("SelectCDPTypeForm"); if (f == null || Gui.Find<global::RalraNor.URLForm>() != null) return false; Press(f, "buttonChooseFile"); return true; },
                Gui.FileDialog("Выберите файл CRL:", "", txt),
                () => { if (Gui.MessageText() == null) return false; Assert.Equal("Выбранный файл не является файлом CRL!", Gui.MessageText()); Gui.Answer(DialogResult.OK); return true; },
                () => { var form = Gui.Find("DialogForm"); if (form == null) return false; form.Close(); return true; },
                () => { var f = Gui.Find("SelectCDPTypeForm"); if (f == null || Gui.Find("DialogForm") != null) return false; Gui.Click(f, "buttonCancel"); return true; },
                () =>
                {
                    if (Gui.Find("SelectCDPTypeForm") != null) return false;
                    // Neither the cancelled URL nor the rejected file may have added a list entry.
                    Assert.Empty(C<ListBox>("listBoxCustomCDP").Items);
                    Window.Close();
                    return true;
                });
        }
    }
}
