using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using EOSPKILib;
using Scripting;
using Security.Tests.Support;
using Xunit;

namespace Security.Tests.ComObjects
{
    [Collection("CryptoService")]
    public class PkiClassTests
    {
        readonly ServiceFixture service;
        readonly PKIClass pki = new PKIClass();

        public PkiClassTests(ServiceFixture service)
        {
            this.service = service;
            pki.Init("LOGMODE=\"ERRORS\";SERVER=\"" + service.HttpUrl + "\";CLIENT_ID=\"pki_pinger\";");
        }

        internal static Dictionary Dict(params object[] keysAndValues)
        {
            var dict = new DictionaryClass();
            for (int i = 0; i < keysAndValues.Length; i += 2)
            {
                object key = keysAndValues[i], value = keysAndValues[i + 1];
                ((IDictionary)dict).Add(ref key, ref value);
            }
            return dict;
        }

        [Fact]
        public void Init_ReachesTheServerOfTheInitString_AndTheDefaultAddressWhenEmpty()
        {
            Assert.Equal("DONE", new PKIClass().Init("SERVER=\"" + service.HttpUrl + "\";"));
            // "" goes to the client's default http://127.0.0.1:8080, where nothing listens here.
            var e = Assert.Throws<COMException>(() => new PKIClass().Init(""));
            Assert.Equal(unchecked((int)0x80004005), e.ErrorCode);
        }

        [Fact]
        public void SetCurrentStore_TakesOneOrAdditionalStores_AndFailsWithEFailWithoutService()
        {
            Assert.Equal("DONE", pki.SetCurrentStore(Dict("StoreLocation", "sscu", "StoreAddress", "", "StoreName", "My")));
            var more = Dict("Count", 1, "AdditionalStore1", Dict("StoreLocation", "sscu", "StoreAddress", "", "StoreName", "Root"));
            Assert.Equal("DONE", pki.SetCurrentStore(Dict("StoreLocation", "sscu", "StoreAddress", "", "StoreName", "My", "AdditionalStores", more)));
            var e = Assert.Throws<COMException>(() => new PKIClass().SetCurrentStore(Dict("StoreLocation", "sscu", "StoreAddress", "", "StoreName", "My")));
            Assert.Equal(unchecked((int)0x80004005), e.ErrorCode);
        }

        [Fact]
        public void EnumStore_EnumCertificates_GetCertInfo_DescribeTheStores()
        {
            object stores = Dict("StoreLocation", "sscu", "StoreAddress", "");
            Assert.Equal("DONE", pki.EnumStore(ref stores));
            var s = (IDictionary)stores;
            Assert.Equal(new[] { "My", "Root" }, Enumerable.Range(1, (int)s["StoreCount"]).Select(i => (string)s["Store" + i]).OrderBy(n => n));

            object certs = Dict("StoreLocation", "sscu", "StoreAddress", "", "StoreName", "My");
            pki.EnumCertificates(ref certs);
            var c = (IDictionary)certs;
            var ids = Enumerable.Range(1, (int)c["CertCount"]).Select(i => (string)c["CertID" + i]).ToList();
            Assert.Equal(new[] { service.Alice.CertId, service.Bob.CertId, service.Carol.CertId }.OrderBy(x => x), ids.OrderBy(x => x));

            object info = null;
            pki.GetCertInfo3(service.Alice.CertId, 1, ref info);
            var alice = (IDictionary)info;
            Assert.Equal(service.Alice.Subject, alice["Description"]);
            Assert.Equal(service.Alice.CertId, alice["CertID"]);
            Assert.True((bool)alice["HasPrivateKey"]);
            Assert.Equal(0, alice["ValidityNumber"]);
            Assert.Equal(service.Root.Subject, ((IDictionary)alice["IssuerCert"])["Description"]);
            pki.GetCertInfo2(service.Carol.CertId, ref info);
            Assert.False((bool)((IDictionary)info)["HasPrivateKey"]);
        }

        [Fact]
        public void GetCert_WritesTheCer_ShowCert2OfAMissingCertificateFailsWithNeed()
        {
            string cer = Path.Combine(service.WorkDir, "pki-bob.cer");
            pki.GetCert(service.Bob.CertId, cer);
            Assert.Equal(new X509Certificate2(service.Bob.CerPath).Thumbprint, new X509Certificate2(cer).Thumbprint);

            Assert.Equal("DONE", pki.ShowCert2(service.Alice.CertId));
            var e = Assert.Throws<COMException>(() => pki.ShowCert2(service.Dave.CertId));
            Assert.Contains("NEED", e.Message);
        }
    }
}
