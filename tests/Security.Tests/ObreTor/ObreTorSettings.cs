using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EOSCrypto;
using Scripting;
using Security.Tests.Support;
using global::ObreTor;

namespace Security.Tests.ObreTor
{
    /// <summary>
    /// ObreTor's settings for a test: a fresh XDG_CONFIG_HOME (Mono's ApplicationData) and profile folder, result
    /// files beside the source. With the fixture's service: remote mode to it, every store list
    /// "sslm:127.0.0.1\My" (in remote mode the code refuses sscu stores; the stand-in keeps sslm/My under its
    /// store root, filled here with the fixture's sscu/My). Without: local mode, "sscu:My", the service's address
    /// (if any) as the custom init string SERVER="…". Main runs ObreTor's Program.Main by reflection.
    /// </summary>
    public sealed class ObreTorSettings : IDisposable
    {
        public const string Store = "sslm:127.0.0.1\\My";
        // 2, 3, 4 mean "none" while there is no profile (last index 0, + 1 + 1/2/3).
        const string NoDefaultProfiles = "default_sign_profile=\"2\" default_encrypt_profile=\"3\" default_decrypt_profile=\"4\"";
        public readonly string Dir, ProfileFolder;
        public string SettingsFile => Path.Combine(Dir, "config", "CARMA", "Context menu handler settings", "ObreTorSettings.dat");

        readonly ServiceFixture service;
        readonly string server, serviceFile;
        readonly string oldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public ObreTorSettings(ServiceFixture service, string defaultProfiles = NoDefaultProfiles) : this(service.WorkDir, service, null, "", defaultProfiles)
        {
            var my = Directory.CreateDirectory(Path.Combine(service.StoreRoot, "sslm", "My")).FullName;
            foreach (var file in Directory.GetFiles(Path.Combine(service.StoreRoot, "sscu", "My")))
                if (!File.Exists(Path.Combine(my, Path.GetFileName(file))))
                    File.Copy(file, Path.Combine(my, Path.GetFileName(file)));
        }

        /// <summary>Local mode; server: the service's address for the init string; serviceFile: the settings' service file.</summary>
        public ObreTorSettings(string server = null, string serviceFile = "", string defaultProfiles = NoDefaultProfiles) : this(Path.GetTempPath(), null, server, serviceFile, defaultProfiles) { }

        ObreTorSettings(string parent, ServiceFixture service, string server, string serviceFile, string defaultProfiles)
        {
            this.service = service;
            this.server = server;
            this.serviceFile = serviceFile;
            Dir = Directory.CreateDirectory(Path.Combine(parent, "obretor-" + Guid.NewGuid().ToString("N").Substring(0, 8))).FullName;
            ProfileFolder = Directory.CreateDirectory(Path.Combine(Dir, "profiles")).FullName;
            Settings(defaultProfiles);
        }

        /// <summary>Writes the settings file; defaultProfiles: its default_*_profile attributes.</summary>
        public void Settings(string defaultProfiles)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Dir, "config"));
            string store = service != null ? Store : "sscu:My";
            File.WriteAllText(SettingsFile,
                "<carma_context_menu_handler_settings log_mode=\"0\" profile_folder=\"" + ProfileFolder + "\" service_file_path=\"" + serviceFile + "\" " +
                "enable_remote_mode=\"" + (service != null ? 1 : 0) + "\" remote_server_address=\"" + service?.HttpUrl + "\" result_folder_mode=\"1\" " +
                "enable_custom_initstring=\"" + (server != null ? 1 : 0) + "\" custom_init_string=\"" + (server != null ? "SERVER=&quot;" + server + "&quot;;" : "") + "\" " + defaultProfiles + ">" +
                "<user_cert_store_address store0=\"" + store + "\"/><verify_cert_store_address store0=\"" + store + "\"/>" +
                "<encryption_recepients_cert_store_address store0=\"" + store + "\"/></carma_context_menu_handler_settings>");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfigHome);
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }

        /// <summary>Writes a profile through ObreTor's ProfileConfiguration; returns its index.</summary>
        public int Profile(ProfileConfiguration.ProfileTypes type, string name, Action<ProfileConfiguration> fill)
        {
            var profile = new ProfileConfiguration(ProfileFolder) { iProfileType = (int)type, strProfileName = name };
            fill(profile);
            profile.WriteProfile();
            return profile.GetProfileListByType((int)type).First(p => p.strProfileName == name).iProfileIndex;
        }

        /// <summary>As ObreTor's code wants paths: it splits and joins them at backslashes (MONO_IOMAP maps them).</summary>
        public static string Win(string path) { return path.Replace('/', '\\'); }

        /// <summary>A file with the given text in the settings' folder.</summary>
        public string Doc(string name, string text)
        {
            var path = Path.Combine(Dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>A crypto object (the COM stand-in) on the fixture's service.</summary>
        public Crypto2Class Crypto()
        {
            var crypto = new Crypto2Class();
            crypto.Init2("SERVER=\"" + service.HttpUrl + "\";");
            return crypto;
        }

        /// <summary>A file with the given text, encrypted in place by Alice to the recipients (DER).</summary>
        public string Container(string name, string text, params TestCert[] recipients)
        {
            return Encrypt(Doc(name, text), recipients);
        }

        /// <summary>The file encrypted in place by Alice to the recipients (DER).</summary>
        public string Encrypt(string file, params TestCert[] recipients)
        {
            var list = new DictionaryClass();
            object key = "recipientsCount", value = recipients.Length;
            list.Add(ref key, ref value);
            for (int i = 0; i < recipients.Length; i++)
            {
                key = "recipientCertId" + (i + 1); value = recipients[i].CertId;
                list.Add(ref key, ref value);
            }
            Crypto().EncryptMulty(file, service.Alice.CertId, list, 0);
            return file;
        }

        public static void Main(params string[] args)
        {
            typeof(global::ObreTor.ApplicationConfiguration).Assembly.GetType("ObreTor.Program")
                .GetMethod("Main", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
        }

        /// <summary>A private field of a form (its controls).</summary>
        public static T Field<T>(object form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>Presses the button once the current step returns, so that a modal window it opens does not hold the step.</summary>
        public static bool Press(Form form, string button)
        {
            form.BeginInvoke((Action)(() => Gui.Click(form, button)));
            return true;
        }

        /// <summary>Answers the message box whose text contains the given part; false while there is none.</summary>
        public static bool Answer(string textPart, DialogResult result)
        {
            var text = Gui.MessageText();
            if (text == null || !text.Contains(textPart))
                return false;
            Gui.Answer(result);
            return true;
        }

        /// <summary>Selects the certificate node (any level) whose text is certId.</summary>
        public static void Select(TreeView tree, string certId)
        {
            tree.SelectedNode = tree.Nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(n.Nodes.Cast<TreeNode>())).First(n => n.Text == certId);
        }
    }
}
