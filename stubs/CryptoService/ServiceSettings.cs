// Stand-in for the crypto service's reading of the settings file RalraNor writes
// (UTF-16 INI, section [Service settings]; see RalraNor/src/ConfigFileParser.cs).
using System;
using System.IO;

namespace CryptoService
{
    class ServiceSettings
    {
        public bool EnableHttp = true;
        public int HttpPort = 8080;
        public bool EnablePipe = true;
        // The pipe BellariaPipeClient.DefaultPipeAddress (pipe://localhost/bellaria) names.
        public string PipeName = "bellaria";

        // The given file, else the user file, else the common file RalraNor writes; defaults when none exists.
        public static ServiceSettings Load(string file)
        {
            var result = new ServiceSettings();
            if (file == null)
            {
                const string name = "CARMA/BrirariaCryptoSvcConfig.ini";
                file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), name);
                if (!File.Exists(file))
                    file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), name);
                if (!File.Exists(file))
                    return result;
            }
            string section = null;
            foreach (var raw in File.ReadAllLines(file)) // the BOM tells UTF-16 from UTF-8
            {
                var line = raw.Trim();
                if (line.StartsWith("["))
                    section = line;
                int eq = line.IndexOf('=');
                if (section != "[Service settings]" || line.Contains("#") || eq < 0)
                    continue;
                var key = line.Substring(0, eq).Trim().ToUpperInvariant();
                var value = line.Substring(eq + 1).Trim();
                if (key == "ENABLEHTTP") result.EnableHttp = value != "0";
                else if (key == "HTTPPORT") result.HttpPort = int.Parse(value);
                else if (key == "ENABLEPIPE") result.EnablePipe = value != "0";
                // Windows pipe names ignore case and the client lowers its address, so the name is lowered here.
                else if (key == "PIPENAME" && value.Length > 0) result.PipeName = value.ToLowerInvariant();
            }
            return result;
        }
    }
}
