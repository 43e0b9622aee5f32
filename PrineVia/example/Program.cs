using System;
using System.IO;
using System.Linq;
using PrineVia.Client;

namespace SignExample
{
    /// <summary>
    /// Пример: подпись файла через BellariaHttpClient и проверка подписи.
    /// SignExample.exe файл [адрес сервиса] [идентификатор сертификата]
    /// Without a certificate id the first certificate with a private key in the user's MY store
    /// is used. The detached signature is written beside the file as файл.sig.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("SignExample.exe файл [адрес сервиса] [идентификатор сертификата]");
                return 2;
            }
            string fileName = args[0];
            string url = args.Length > 1 ? args[1] : BellariaHttpClient.DefaultUrl;

            var client = new BellariaHttpClient(url);
            client.Init("CLIENT_ID=SignExample");

            string certId = args.Length > 2 ? args[2] :
                client.EnumCertificates(new CarmaStoreNameAddress() { location = "sscu", address = "", name = "MY" })
                      .First(id => client.GetCertInfo(id, false).HasPrivateKey);
            Console.WriteLine("Сертификат: " + certId);

            byte[] signature = client.Sign(fileName, certId);
            File.WriteAllBytes(fileName + ".sig", signature);
            Console.WriteLine("Подпись: " + fileName + ".sig (" + signature.Length + " байт)");

            VerifyResult result = client.Verify(File.ReadAllBytes(fileName), signature);
            Console.WriteLine("Проверка: " + result.ToTechnicalResultString());
            return result.IsSignValid ? 0 : 1;
        }
    }
}
