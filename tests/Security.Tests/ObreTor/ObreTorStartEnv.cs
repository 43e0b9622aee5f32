using System;
using System.IO;
using System.Reflection;

namespace Security.Tests.ObreTor
{
    /// <summary>
    /// A temp settings folder for ObreTor (Mono's ApplicationData follows XDG_CONFIG_HOME at run time)
    /// with a written ObreTorSettings.dat and an empty profile folder; runs Program.Main by reflection.
    /// </summary>
    internal sealed class ObreTorEnv : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "obretor-" + Guid.NewGuid().ToString("N"));
        public string ProfileFolder => Path.Combine(Root, "profiles");
        public string SettingsFile => Path.Combine(Root, "config", "CARMA", "Context menu handler settings", "ObreTorSettings.dat");
        private readonly string oldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        // The default profiles 2, 3, 4 mean "none" while there is no profile (last index 0, + 1 + 1/2/3).
        // server: the service's address, put in as the custom init string SERVER="…"; (remote mode would also drop the sscu stores).
        public ObreTorEnv(string serviceFile = "", string server = null, int defaultSign = 2, int defaultEncrypt = 3, int defaultDecrypt = 4)
        {
            Directory.CreateDirectory(ProfileFolder);
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            File.WriteAllText(SettingsFile,
                "<carma_context_menu_handler_settings log_mode=\"0\" profile_folder=\"" + ProfileFolder +
                "\" service_file_path=\"" + serviceFile + "\" cryptoax_log_file_path=\"\" pki_log_file_path=\"\" enable_remote_mode=\"0\" " +
                "remote_server_address=\"\" timestamp_server_address=\"\" result_folder_mode=\"1\" enable_custom_initstring=\"" + (server != null ? 1 : 0) +
                "\" custom_init_string=\"" + (server != null ? "SERVER=&quot;" + server + "&quot;;" : "") + "\" enable_custom_ocsp=\"0\" custom_ocsp_address=\"\" default_sign_profile=\"" + defaultSign +
                "\" default_encrypt_profile=\"" + defaultEncrypt + "\" default_decrypt_profile=\"" + defaultDecrypt + "\"><user_cert_store_address store0=\"sscu:My\" />" +
                "<verify_cert_store_address store0=\"sscu:My\" /><encryption_recepients_cert_store_address store0=\"sscu:My\" /></carma_context_menu_handler_settings>");
        }

        public static void Main(params string[] args)
        {
            MethodInfo main = typeof(global::ObreTor.ContextMenuHandler).Assembly.GetType("ObreTor.Program").GetMethod("Main");
            try
            {
                main.Invoke(null, new object[] { args });
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfigHome);
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
