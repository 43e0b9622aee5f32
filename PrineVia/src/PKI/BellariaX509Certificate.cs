using System;
using System.Linq;
using PrineVia.Client;

namespace PrineVia.PKI
{
    /// <summary>
    /// Сертификат хранилищ сервиса, известный сервису по идентификатору CertID.
    /// </summary>
    public class BellariaX509Certificate : BellariaContextObject
    {
        /// <summary>
        /// Locations searched by SelectStore, in this order.
        /// </summary>
        static readonly string[] SearchLocations = { "sscu", "sslm" };

        public BellariaX509Certificate(string certId)
        {
            CertID = certId;
        }

        /// <summary>
        /// The service parses the certificate and gives its CertID; a null context keeps
        /// DefaultInstance.
        /// </summary>
        public BellariaX509Certificate(byte[] rawData, BellariaCryptoServiceContext cryptoContext)
        {
            if (cryptoContext != null)
            {
                context = cryptoContext;
            }
            CertID = context.BellariaClient.ParseCert(rawData)[0].CertId;
        }

        /// <summary>
        /// Идентификатор сертификата в сервисе (Serial + Issuer).
        /// </summary>
        public string CertID { get; private set; }

        /// <summary>
        /// Adds the first store of SearchLocations holding this certificate to the client's
        /// current stores; the default MY stores are always there, so a certificate found in MY,
        /// or in no store, leaves them as they are.
        /// </summary>
        public void SelectStore()
        {
            var client = context.BellariaClient;
            foreach (var location in SearchLocations)
            {
                foreach (var name in client.EnumStores(location, String.Empty))
                {
                    var store = new CarmaStoreNameAddress() { location = location, address = String.Empty, name = name };
                    if (client.EnumCertificates(store).Contains(CertID))
                    {
                        if (!String.Equals(name, "MY", StringComparison.OrdinalIgnoreCase))
                        {
                            client.SetStores(new[] { store });
                        }
                        return;
                    }
                }
            }
        }
    }
}
