using System;
using System.Linq;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Net;

namespace RalraNor
{
    static class Program
    {
        /// <summary>
        /// Win32 SendMessage, used here only to send BCM_SETSHIELD to the settings form's buttons.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, int Wparam, int Lparam);

        // Private variables.
        private static uint BCM_SETSHIELD = 5644;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // SetCompatibleTextRenderingDefault must run before any window is created, so both
            // calls come before the SettingsForm constructor.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            SettingsForm sf = new SettingsForm();

            // Reading Handle creates the button's window if needed, so the shield can be set
            // before the form is shown.
            SendMessage(sf.buttonSaveAsCommon.Handle, BCM_SETSHIELD, 0, 1);
            SendMessage(sf.btnGenSSLCertificate.Handle, BCM_SETSHIELD, 0, 1);

            // The list contains a space twice; the duplicate has no effect on Trim.
            char[] charsToTrim = { '-', '"', '\'', ',', ';', ':', '*', '/', ' ', '\\', ' ' };

            foreach (string str in args)
            {
                // Leading and trailing punctuation is trimmed and case ignored, so
                // "--SaveToCommon" and "/gensslcertificate" both match. args[1] is always the
                // value, whatever position the keyword has, and the form is never shown. Without a
                // value the exit code is 1.
                if (str.Trim(charsToTrim).ToUpper().CompareTo("SAVETOCOMMON") == 0)
                {
                    if (args.Length > 1)
                        sf.SaveSettingsToCommon(true, true, args[1]);
                    else
                        Environment.ExitCode = 1;
                    // Returning here skips Application.Run, so the process ends without a message
                    // loop and keeps whatever exit code was set.
                    return;
                }
                else if (str.Trim(charsToTrim).ToUpper().CompareTo("GENSSLCERTIFICATE") == 0)
                {
                    // With isConsole true, GenSSLCertificate reports failure only through exit
                    // code 1 and shows no error box.
                    if (args.Length > 1)
                        Utils.GenSSLCertificate(true, args[1]);
                    else
                        Environment.ExitCode = 1;
                    return;
                }
            }
            // No recognised keyword was found, so the settings form runs as the main window.
            Application.Run(sf);
        }
    }

    /// <summary>
    /// Static helpers for reading, generating and checking TLS certificates; all paths below the
    /// gnutls folder are relative to the current working directory.
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// Получить домены из сертификата при его наличии
        /// </summary>
        public static string[] GetCertificateDomains(string certFilePath = null)
        {
            // The default is the same CARMA\server.cer that GenSSLCertificate copies into, so by
            // default this reads the last installed certificate.
            if (string.IsNullOrEmpty(certFilePath))
            {
                certFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CARMA", "server.cer");
            }

            if (!File.Exists(certFilePath))
            {
                // A missing file returns an empty array without any message box, unlike the
                // failure paths below.
                return new string[] { };
            }

            try
            {
                X509Certificate2 cert = new X509Certificate2(certFilePath);
                // Only the first Subject Alternative Name extension is read; any others are
                // ignored.
                X509Extension ext = cert.Extensions.Cast<X509Extension>().FirstOrDefault(e => e.Oid.Value == "2.5.29.17"/*SubjectAltName*/);
                if (ext != null)
                {
                    string extText = new AsnEncodedData(ext.Oid, ext.RawData).Format(true);
                    // Mono formats an IP entry as "Unknown (135)=7F000001"; it is turned into "IP Address=127.0.0.1".
                    extText = Regex.Replace(extText, @"Unknown \(135\)=([0-9A-F]+)", m => "IP Address=" + new IPAddress(Enumerable.Range(0, m.Groups[1].Value.Length / 2).Select(i => Convert.ToByte(m.Groups[1].Value.Substring(i * 2, 2), 16)).ToArray()));
                    // The "[^=]*" part accepts labels such as "DNS Name" or "IP Address", and the
                    // group takes the rest of the line. For example, "DNS Name=carma.local" yields
                    // "carma.local".
                    string domainPattern = @"(?:DNS|IP)[^=]*=([^\r\n]+)";

                    string[] domains = Regex.Matches(extText, domainPattern).Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
                    if (domains.Length > 0)
                    {
                        return domains;
                    }
                }
                // Reached when there is no SAN extension or no DNS/IP entries in it; after the
                // warning, the empty array below is returned.
                MessageBox.Show("Домен в сертификате '" + certFilePath + "' не был определён.", "Транспорт. Чтение домена", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (CryptographicException)
            {
                // Raised when the file cannot be parsed as a certificate.
                MessageBox.Show("Файл по пути '" + certFilePath + "' не содержит допустимый сертификат.", "Транспорт. Чтение домена", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Произошла ошибка в попытке прочитать домен в сертификате '" + certFilePath + "'. Ошибка: " + ex.Message, "Транспорт. Чтение домена", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Every failure ends here with an empty array, so callers can tell the cases apart
            // only through the message box already shown.
            return new string[] { };
        }

        public static string[] ParseDomainsInput(string domainsNotParse)
        {
            return domainsNotParse.Split(new[] { "\r\n", "\r", "\n", ";", " " }, StringSplitOptions.None).Where(domain => !string.IsNullOrWhiteSpace(domain)).ToArray<string>();
        }

        public static void GenSSLCertificate(bool isConsole, string domainsNotParse)
        {
            string gnutlsFolder = @"gnutls";
            string certRootTemplate = @"cert_template_carmaroot.cfg";
            string certTemplate = @"cert_template_carmassl.cfg";
            string fileRootCer = @"root.cer";
            string fileRootPem = @"root.key.pem";
            string fileServerPem = @"server.pem";
            string fileCarmaCsrPem = @"carma.csr.pem";
            string fileServerCer = @"server.cer";

            string[] domains = ParseDomainsInput(domainsNotParse);

            try
            {
                // For example, on 64-bit Windows this is gnutls\win64-build\bin\certtool.exe.
                string gnutlsApp = Path.Combine(gnutlsFolder, Environment.Is64BitOperatingSystem ? @"win64-build" : @"win32-build", "bin", "certtool.exe");
                if (!File.Exists(gnutlsApp))
                {
                    throw new FileNotFoundException($"Файл '{gnutlsApp}' не найден");
                }
                // Every entry is checked before any file is written, so one bad entry stops the
                // run with nothing generated. An empty list passes this loop.
                foreach (string domain in domains)
                {
                    if (!IsValidDomain(domain))
                    {
                        throw new ArgumentException($"Домен '{domain}' не валидный");
                    }
                }

                // формируем конфиг файлы для генерации 
                CreateConfigForGnuTLS(domains, Path.Combine(gnutlsFolder, certRootTemplate), true);
                // Both templates get the same domain list, but only the server template writes it
                // out.
                CreateConfigForGnuTLS(domains, Path.Combine(gnutlsFolder, certTemplate), false);

                // The root must be generated first, because GenerateCertificate signs the server
                // request with root.cer and root.key.pem.
                GenerateRootCertificate(gnutlsApp, gnutlsFolder, fileRootPem, fileRootCer, certRootTemplate);

                GenerateCertificate(gnutlsApp, gnutlsFolder, fileServerPem, fileCarmaCsrPem, fileRootCer, fileRootPem, fileServerCer, certTemplate);

                // проверяем, что домен сгенерированного сертификата = введённому
                ValidateCertificateDomains(domains, Path.Combine(gnutlsFolder, fileServerCer));

                // копируем сгенерированный сертификат
                string carmaCertFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CARMA");
                // Existing files are overwritten. If the CARMA folder does not exist, File.Copy
                // throws and the catch below reports the error. The root private key is not
                // copied, so the finally block removes its only copy.
                File.Copy(Path.Combine(gnutlsFolder, fileRootCer), Path.Combine(carmaCertFolder, fileRootCer), true);
                File.Copy(Path.Combine(gnutlsFolder, fileServerCer), Path.Combine(carmaCertFolder, fileServerCer), true);
                File.Copy(Path.Combine(gnutlsFolder, fileServerPem), Path.Combine(carmaCertFolder, fileServerPem), true);

                string strDomains = string.Join(", ", domains.Select(domain => $"'{domain}'"));
                if (!isConsole)
                {
                    MessageBox.Show($"Сертификат для доменов [{strDomains}] успешно сгенерирован и добавлен!", "Формирование сертификата TLS", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

                // Runs in console mode too and opens Explorer with the installed server.cer
                // selected.
                Process.Start("explorer.exe", "/select, " + Path.Combine(carmaCertFolder, fileServerCer));
            }
            catch (Exception ex)
            {
                // Console callers get no message text, only exit code 1, which Main leaves as the
                // process result.
                if (isConsole)
                {
                    Environment.ExitCode = 1;
                }
                else
                {
                    MessageBox.Show("Произошла ошибка: " + ex.Message, "Формирование сертификата TLS", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            finally
            {
                // удаляем файлы (папки gnutls может не быть: тогда и файлов нет)
                if (Directory.Exists(gnutlsFolder))
                {
                    // File.Delete does not throw for a missing file, so this cleanup also works
                    // when generation stopped partway through.
                    File.Delete(Path.Combine(gnutlsFolder, fileRootCer));
                    File.Delete(Path.Combine(gnutlsFolder, fileRootPem));
                    File.Delete(Path.Combine(gnutlsFolder, fileServerPem));
                    File.Delete(Path.Combine(gnutlsFolder, fileCarmaCsrPem));
                    File.Delete(Path.Combine(gnutlsFolder, fileServerCer));
                    File.Delete(Path.Combine(gnutlsFolder, certRootTemplate));
                    File.Delete(Path.Combine(gnutlsFolder, certTemplate));
                }
            }
        }

        private static bool IsValidDomain(string domain)
        {
            string pattern = @"^[a-zA-Zа-яА-Я0-9]+(?:[.-][a-zA-Zа-яА-Я0-9]+)*$";
            return Regex.IsMatch(domain, pattern);
        }
        /// <summary>
        /// Decides whether an entry is written as ip_address or dns_name. A bare number such as "1"
        /// also parses, as 0.0.0.1.
        /// </summary>
        private static bool IsIpAddress(string domain)
        {
            return IPAddress.TryParse(domain, out _);
        }

        // Метод для создания конфигурационного файла для GnuTLS
        private static void CreateConfigForGnuTLS(string[] domains, string file, bool isRoot)
        {
            // Root and server get their own common name and serial (1 and 2), so the server
            // certificate's issuer is the root; only the root gets "ca". 3650 days is about ten years.
            string options =
                "organization = \"Sample Software Group\"\n" +
                "locality = \"Moscow\"\n" +
                "state = Moscow\n" +
                "country = RU\n" +
                (isRoot ? "ca\n" : "") +
                "cn = \"Carma " + (isRoot ? "root" : "server") + " SSL Certificate\"\n\n" +
                "serial = " + (isRoot ? "1" : "2") + "\n" +
                "expiration_days = 3650\n";
            if (!isRoot)
            {
                foreach (var domain in domains)
                {
                    options += $"{(IsIpAddress(domain) ? "ip_address" : "dns_name")} = {domain}\n";
                }
            }
            // Overwrites any earlier template of the same name.
            File.WriteAllText(file, options);
        }

        /// <summary>
        /// Two certtool runs in order: a private key, then a self-signed root certificate built
        /// from that key and the root template.
        /// </summary>
        private static void GenerateRootCertificate(string gnutlsApp, string gnutlsFolder, string fileRootPem, string fileRootCer, string certRootTemplate)
        {

            // Each certtool step gets 60 s (a 4096-bit key can take several seconds); a timeout throws and the finally block in
            // GenSSLCertificate removes the files.
            int iWaiForExitMs = 60000;
            using (Process p = new Process())
            {
                ProcessStartInfo info = new ProcessStartInfo
                {
                    FileName = gnutlsApp,
                    Arguments = $"-p --bits 4096 --outfile \"{Path.Combine(gnutlsFolder, fileRootPem)}\"", // создаём закрытый ключ
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                };
                p.StartInfo = info;
                p.Start();
                if (!p.WaitForExit(iWaiForExitMs))
                {
                    throw new Exception("gnutls.exe - Слишком долгая генерация *.pem файла (root)");
                }
                // info is the same object as p.StartInfo, so changing Arguments here changes the
                // next run of the same Process instance.
                info.Arguments = $"--generate-self-signed --load-privkey \"{Path.Combine(gnutlsFolder, fileRootPem)}\" --outfile \"{Path.Combine(gnutlsFolder, fileRootCer)}\" --template \"{Path.Combine(gnutlsFolder, certRootTemplate)}\"";
                p.Start();
                if (!p.WaitForExit(iWaiForExitMs))
                {
                    throw new Exception("gnutls.exe - Слишком долгая генерация *.cer файла (root)");
                }
            }
        }
        /// <summary>
        /// Three certtool runs, each using the previous output: the server key, a request built
        /// from the server template, and the server certificate signed with the root certificate
        /// and key.
        /// </summary>
        private static void GenerateCertificate(string gnutlsApp, string gnutlsFolder, string fileServerPem, string fileCarmaCsrPem, string fileRootCer, string fileRootPem, string fileServerCer, string certTemplate)
        {
            int iWaiForExitMs = 60000;
            using (Process p = new Process())
            {
                ProcessStartInfo info = new ProcessStartInfo
                {
                    FileName = gnutlsApp,
                    Arguments = $"--generate-privkey --bits 4096 --outfile \"{Path.Combine(gnutlsFolder, fileServerPem)}\"", // создаём закрытый ключ
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                };
                p.StartInfo = info;
                p.Start();
                if (!p.WaitForExit(iWaiForExitMs))
                {
                    throw new Exception("gnutls.exe - Слишком долгая генерация *.pem файла");
                }
                info.Arguments = $"--generate-request --load-privkey \"{Path.Combine(gnutlsFolder, fileServerPem)}\" --outfile \"{Path.Combine(gnutlsFolder, fileCarmaCsrPem)}\" --template \"{Path.Combine(gnutlsFolder, certTemplate)}\"";
                p.Start();
                if (!p.WaitForExit(iWaiForExitMs))
                {
                    throw new Exception("gnutls.exe - Слишком долгая генерация *.csr.pem файла");
                }
                // The template is passed again here as well as for the request; this is the file
                // that holds the dns_name and ip_address lines.
                info.Arguments = $"--generate-certificate --load-request \"{Path.Combine(gnutlsFolder, fileCarmaCsrPem)}\" --load-ca-certificate \"{Path.Combine(gnutlsFolder, fileRootCer)}\" --load-ca-privkey \"{Path.Combine(gnutlsFolder, fileRootPem)}\" --outfile \"{Path.Combine(gnutlsFolder, fileServerCer)}\" --template \"{Path.Combine(gnutlsFolder, certTemplate)}\"";
                p.Start();
                if (!p.WaitForExit(iWaiForExitMs))
                {
                    throw new Exception("gnutls.exe - Слишком долгая генерация *.cer файла");
                }
            }
        }

        /// <summary>
        /// Each requested entry must appear in the certificate's SAN list exactly as typed;
        /// Contains uses ordinary string equality, so letter case matters. If the list is empty,
        /// GetCertificateDomains shows its warning box even in console mode.
        /// </summary>
        private static void ValidateCertificateDomains(string[] domains, string certificatePath)
        {
            string[] certDomains = Utils.GetCertificateDomains(certificatePath);
            foreach (string domain in domains)
            {
                if (!certDomains.Contains(domain))
                {
                    throw new Exception(string.Format("Сгенерированный сертификат не принадлежит домену '{0}'. Домен был определён как '{1}'", domain, string.Join(", ", certDomains)));
                }
            }
        }
    }

    /// <summary>
    /// A small dialog that offers two ways to set a CRL distribution point; the caller reads
    /// strNewCDP after the dialog closes.
    /// </summary>
    public class SelectCDPTypeForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button buttonEnterURL;
        private System.Windows.Forms.Button buttonChooseFile;
        private System.Windows.Forms.Button buttonCancel;

        public SelectCDPTypeForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stays empty when the user cancels or leaves either sub-dialog without a value.
        /// </summary>
        public string strNewCDP = "";

        private void buttonChooseFile_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.OpenFileDialog oOpenFileDlg = new System.Windows.Forms.OpenFileDialog();
            oOpenFileDlg.Title = "Выберите файл CRL:";

            //Set up and apply the filter.
            oOpenFileDlg.Filter = "Файлы CRL|*.crl|Все файлы|*.*";
            oOpenFileDlg.FilterIndex = 0;

            //Show the Open File Dialog
            System.Windows.Forms.DialogResult result = oOpenFileDlg.ShowDialog(this);


            // The text after the last dot must be exactly "crl", so "list.CRL" is rejected. The
            // picker reopens until a .crl file is chosen or it is cancelled.
            while (result == System.Windows.Forms.DialogResult.OK && oOpenFileDlg.FileName.Substring(oOpenFileDlg.FileName.LastIndexOf(".") + 1) != "crl")
            {
                System.Windows.Forms.MessageBox.Show("Выбранный файл не является файлом CRL!");
                result = oOpenFileDlg.ShowDialog(this);
            }

            if (result == System.Windows.Forms.DialogResult.OK && oOpenFileDlg.FileName != "")
            {
                this.strNewCDP = "file://";
                this.strNewCDP += oOpenFileDlg.FileName;
                Close();
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void buttonEnterURL_Click(object sender, EventArgs e)
        {
            URLForm urlF = new URLForm();
            urlF.ShowDialog(this);
            // An empty strURL means no URL was entered, so this dialog stays open for another
            // choice.
            if (urlF.strURL != "")
            {
                this.strNewCDP = urlF.strURL;
                Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Cancel is the CancelButton, so Esc closes the dialog; Enter triggers the file picker.
        /// With ControlBox off there is no title-bar close button.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonEnterURL = new System.Windows.Forms.Button();
            this.buttonChooseFile = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // buttonEnterURL
            // 
            this.buttonEnterURL.Location = new System.Drawing.Point(12, 12);
            this.buttonEnterURL.Name = "buttonEnterURL";
            this.buttonEnterURL.Size = new System.Drawing.Size(106, 51);
            this.buttonEnterURL.TabIndex = 0;
            this.buttonEnterURL.Text = "Ввести URL";
            this.buttonEnterURL.UseVisualStyleBackColor = true;
            this.buttonEnterURL.Click += new System.EventHandler(this.buttonEnterURL_Click);
            // 
            // buttonChooseFile
            // 
            this.buttonChooseFile.Location = new System.Drawing.Point(124, 12);
            this.buttonChooseFile.Name = "buttonChooseFile";
            this.buttonChooseFile.Size = new System.Drawing.Size(106, 51);
            this.buttonChooseFile.TabIndex = 0;
            this.buttonChooseFile.Text = "Выбрать место расположения файла";
            this.buttonChooseFile.UseVisualStyleBackColor = true;
            this.buttonChooseFile.Click += new System.EventHandler(this.buttonChooseFile_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(12, 69);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(218, 38);
            this.buttonCancel.TabIndex = 0;
            this.buttonCancel.Text = "Отмена";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // SelectCDPTypeForm
            // 
            this.AcceptButton = this.buttonChooseFile;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(235, 119);
            this.ControlBox = false;
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonChooseFile);
            this.Controls.Add(this.buttonEnterURL);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectCDPTypeForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }

    /// <summary>
    /// Proxy kinds with fixed integer values from 0 to 3; ProxyTypeNone is 0.
    /// </summary>
    internal enum ProxyType : int
    {
        ProxyTypeNone = 0,
        ProxyTypeHttp = 1,
        ProxyTypeSocks4 = 2,
        ProxyTypeSocks5 = 3,
    }
}
