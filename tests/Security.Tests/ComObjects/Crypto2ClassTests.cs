using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using EOSCrypto;
using EOSPKILib;
using Scripting;
using Security.Tests.Support;
using Xunit;

namespace Security.Tests.ComObjects
{
    [Collection("CryptoService")]
    public class Crypto2ClassTests
    {
        readonly ServiceFixture service;
        readonly Crypto2Class crypto = new Crypto2Class();
        readonly string dir;
        readonly byte[] content = Encoding.UTF8.GetBytes("Договор № 17 от 01.02.2024");

        public Crypto2ClassTests(ServiceFixture service)
        {
            this.service = service;
            string init = "SERVER=\"" + service.HttpUrl + "\";";
            var pki = new PKIClass();
            pki.Init(init);
            pki.SetCurrentStore(PkiClassTests.Dict("StoreLocation", "sscu", "StoreAddress", "", "StoreName", "My"));
            crypto.Init2(init);
            dir = Directory.CreateDirectory(Path.Combine(service.WorkDir, "crypto-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        string DataFile(string name)
        {
            string file = Path.Combine(dir, name);
            File.WriteAllBytes(file, content);
            return file;
        }

        // The attached DER signature with one byte of its content changed.
        byte[] Tampered(byte[] signature)
        {
            var copy = (byte[])signature.Clone();
            int at = Enumerable.Range(0, copy.Length - content.Length).First(i => copy.Skip(i).Take(content.Length).SequenceEqual(content));
            copy[at] ^= 1;
            return copy;
        }

        [Fact]
        public void Sign2_Detached_IsVerified_AndInvalidAfterTheDataChanged()
        {
            string data = DataFile("a.txt"), sig = data + ".sig";
            Assert.Equal("DONE", crypto.Sign2(data, sig, service.Alice.CertId, 0, 2, "Комментарий", "a.txt", 0, 0));
            Assert.Equal("Detached", crypto.GetSignType(sig));
            Assert.Equal("DONE Valid", crypto.Verify(data, sig));
            File.AppendAllText(data, "!");
            Assert.StartsWith("DONE Invalid", crypto.Verify(data, sig));
        }

        [Fact]
        public void Sign2_AttachedBase64_IsVerifiedWithItsContentWritten_AndInvalidAfterTheContentChanged()
        {
            string data = DataFile("b.txt"), sig = data + ".sig", extracted = data + ".out";
            crypto.Sign2(data, sig, service.Bob.CertId, 1, 2, "", "", 0, 1);
            byte[] der = Convert.FromBase64String(File.ReadAllText(sig));
            Assert.Equal("Attached", crypto.GetSignType(sig));
            Assert.Equal("DONE Valid", crypto.Verify(sig, "attached\"" + extracted + "\""));
            Assert.Equal(content, File.ReadAllBytes(extracted));
            File.WriteAllBytes(sig, Tampered(der));
            Assert.NotEqual("DONE Valid", crypto.Verify(sig, "attached"));
        }

        [Fact]
        public void AddSigner_And_CoSign_ChangeTheAttachedSignatureInPlace()
        {
            string sig = DataFile("c.txt") + ".sig";
            crypto.Sign2(Path.Combine(dir, "c.txt"), sig, service.Alice.CertId, 1, 2, "", "", 0, 0);
            // SignForm's add-signer call: the data file is the attached signature, sig "attached".
            crypto.Sign2(sig, "attached", service.Bob.CertId, 1, 2, "", "", 1, 0);
            crypto.CoSign(sig, "attached", service.Alice.CertId, 0, "", "", 1, 1);

            object info = null;
            crypto.GetSignInfo(sig, "", ref info);
            var signs = (IDictionary)info;
            Assert.Equal(2, signs["SignInfoCount"]);
            var second = (IDictionary)signs["SignInfo2"];
            Assert.Equal(service.Bob.Subject, ((IDictionary)second["SignCert"])["Description"]);
            Assert.Equal(1, ((IDictionary)second["CoSigners"])["SignInfoCount"]);
            Assert.Equal("Attached", crypto.GetSignType(sig));
            Assert.Equal("DONE Valid", crypto.Verify(sig, "attached"));
        }

        [Fact]
        public void DetachSignature_Then_AttachSignature_GivesTheSignatureBack()
        {
            string attached = DataFile("d.txt") + ".sig", detached = attached + ".det", data = attached + ".data", again = attached + ".att";
            crypto.Sign2(Path.Combine(dir, "d.txt"), attached, service.Alice.CertId, 1, 1, "", "", 0, 0);
            crypto.DetachSignature(attached, detached, data);
            Assert.Equal(content, File.ReadAllBytes(data));
            Assert.Equal("Detached", crypto.GetSignType(detached));
            Assert.Equal("DONE Valid", crypto.Verify(data, detached));
            crypto.AttachSignature(detached, data, again);
            Assert.Equal(File.ReadAllBytes(attached), File.ReadAllBytes(again));
        }

        [Fact]
        public void EncryptMulty_ToTwo_IsListedAndDecryptedByOne()
        {
            string file = DataFile("e.txt");
            var recipients = PkiClassTests.Dict("recipientsCount", 2, "recipientCertId1", service.Alice.CertId, "recipientCertId2", service.Bob.CertId);
            Assert.Equal("DONE", crypto.EncryptMulty(file, service.Alice.CertId, recipients, 1));
            Assert.NotEqual(content, File.ReadAllBytes(file));

            object list = null;
            crypto.GetRecepientsList(file, ref list);
            var l = (IDictionary)list;
            Assert.Equal(new[] { service.Alice.CertId, service.Bob.CertId }.OrderBy(x => x), Enumerable.Range(1, (int)l["CertCount"]).Select(i => (string)l["CertID" + i]).OrderBy(x => x));
            crypto.Decrypt2(file, service.Bob.CertId);
            Assert.Equal(content, File.ReadAllBytes(file));
        }

        [Fact]
        public void Decrypt2_WithoutThePrivateKey_Fails_0x80C83FB0()
        {
            string file = DataFile("f.txt");
            crypto.EncryptMulty(file, service.Alice.CertId, PkiClassTests.Dict("recipientsCount", 1, "recipientCertId1", service.Carol.CertId), 0);
            var e = Assert.Throws<COMException>(() => crypto.Decrypt2(file, service.Carol.CertId));
            Assert.Equal(unchecked((int)0x80C83FB0), e.ErrorCode);
        }
    }
}
