// Stand-in for the crypto service (BrirariaCryptoSvc) that RalraNor configures and PrineVia's
// client calls: start-up, settings and listeners.
// Usage: CryptoService.exe [storeRoot] [settingsFile]
//   storeRoot    folder of the certificate stores <root>/<location>/<name>/ (default <ApplicationData>/CARMA/Stores)
//   settingsFile RalraNor's settings file (default the user file, then the common file; none: HTTP 8080 and pipe "bellaria")
using System;
using System.IO;
using System.Threading;

namespace CryptoService
{
    static class Program
    {
        static int Main(string[] args)
        {
            var storeRoot = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CARMA", "Stores");
            var settings = ServiceSettings.Load(args.Length > 1 ? args[1] : null);
            var handler = new RequestHandler(new CertStores(storeRoot));
            if (settings.EnableHttp)
                new HttpServer(settings.HttpPort, handler).Start();
            if (settings.EnablePipe)
                new PipeServer(settings.PipeName, handler).Start();
            Console.WriteLine("CryptoService: stores {0}; HTTP {1}; pipe {2}", storeRoot,
                settings.EnableHttp ? "http://127.0.0.1:" + settings.HttpPort + "/" : "off",
                settings.EnablePipe ? settings.PipeName : "off");
            Console.WriteLine("READY");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
