// Stand-in for the crypto service's cryptography: CMS signatures (SignedCms), countersignatures,
// envelopes (AES-256-CBC with RSA key transport), hashes and raw RSA signatures, with the certificates of the stores.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;

namespace CryptoService
{
    class Cms
    {
        // The client's VerifyResult.NOVERIFY: the signature was not checked.
        const int NoVerify = 16199;
        // TRUST_E_BAD_DIGEST: the signature does not match the data.
        const int BadSignature = unchecked((int)0x80096010);
        const string TimeFormat = "yyyy-MM-dd HH:mm:ss";
        static readonly Oid Sha256 = new Oid("2.16.840.1.101.3.4.2.1");

        readonly CertStores stores;

        public Cms(CertStores stores)
        {
            this.stores = stores;
        }

        CmsSigner Signer(X509Certificate2 cert, int certInclude, string comment, string uri)
        {
            var signer = new CmsSigner(SubjectIdentifierType.IssuerAndSerialNumber, cert);
            signer.DigestAlgorithm = Sha256;
            // CertInclude: 0 No, 1 OnlyEndCert, 2 FullChain.
            signer.IncludeOption = certInclude == 0 ? X509IncludeOption.None : X509IncludeOption.EndCertOnly;
            if (certInclude == 2)
                for (var issuer = stores.IssuerOf(cert); issuer != null; issuer = stores.IssuerOf(issuer))
                    signer.Certificates.Add(issuer);
            signer.SignedAttributes.Add(new Pkcs9SigningTime(DateTime.UtcNow));
            if (!string.IsNullOrEmpty(comment))
                signer.SignedAttributes.Add(new Pkcs9DocumentDescription(comment));
            if (!string.IsNullOrEmpty(uri))
                signer.SignedAttributes.Add(new Pkcs9DocumentName(uri));
            return signer;
        }

        // content null: the signature is taken as attached.
        static SignedCms Decode(byte[] signature, byte[] content)
        {
            if (signature == null || signature.Length == 0)
                throw new ServiceError("Нет подписи");
            var cms = content != null ? new SignedCms(new ContentInfo(content), true) : new SignedCms();
            try
            {
                cms.Decode(signature);
            }
            catch (Exception e)
            {
                throw new ServiceError("Не удалось разобрать подпись: " + e.Message);
            }
            return cms;
        }

        // Sign data; with an existing detached signature the new signer is added to it.
        public byte[] Sign(byte[] data, byte[] existing, bool attached, string certId, int certInclude, string comment, string uri)
        {
            var entry = stores.FindWithKey(certId);
            var cms = new SignedCms(new ContentInfo(data), !attached);
            if (existing != null && !attached)
                cms.Decode(existing);
            cms.ComputeSignature(Signer(entry.Cert, certInclude, comment, uri));
            return cms.Encode();
        }

        // Countersignature of the signer at signerIndex.
        public byte[] CoSign(byte[] signature, int signerIndex, string certId, int certInclude, string comment, string uri)
        {
            var entry = stores.FindWithKey(certId);
            var cms = Decode(signature, null);
            if (signerIndex < 0 || signerIndex >= cms.SignerInfos.Count)
                throw new ServiceError("Нет подписи с номером " + signerIndex);
            cms.SignerInfos[signerIndex].ComputeCounterSignature(Signer(entry.Cert, certInclude, comment, uri));
            return cms.Encode();
        }

        // A detached CMS signature whose messageDigest is the given hash (SHA-1/256/384/512 by its length).
        public byte[] SignHash(byte[] hash, string certId, int certInclude, string comment, string uri)
        {
            var entry = stores.FindWithKey(certId);
            var cert = entry.Cert;
            var hashName = HashByLength(hash);
            var digestAlg = Der.Seq(Der.Oid(CryptoConfig.MapNameToOID(hashName.Name)), Der.Null());
            var attributes = new List<byte[]>
            {
                Der.Attribute("1.2.840.113549.1.9.3", Der.Oid("1.2.840.113549.1.7.1")),
                Der.Attribute("1.2.840.113549.1.9.5", Der.Tlv(0x17, Encoding.ASCII.GetBytes(DateTime.UtcNow.ToString("yyMMddHHmmss", CultureInfo.InvariantCulture) + "Z"))),
                Der.Attribute("1.2.840.113549.1.9.4", Der.Tlv(0x04, hash)),
            };
            if (!string.IsNullOrEmpty(comment))
                attributes.Add(Der.Attribute("1.3.6.1.4.1.311.88.2.2", new Pkcs9DocumentDescription(comment).RawData));
            if (!string.IsNullOrEmpty(uri))
                attributes.Add(Der.Attribute("1.3.6.1.4.1.311.88.2.1", new Pkcs9DocumentName(uri).RawData));
            var attrContent = Der.Concat(attributes.OrderBy(a => a, Der.Order).ToArray()); // DER SET OF order
            var signature = cert.GetRSAPrivateKey().SignData(Der.Tlv(0x31, attrContent), hashName, RSASignaturePadding.Pkcs1);
            var serial = cert.GetSerialNumber().Reverse().ToArray();
            var signerInfo = Der.Seq(
                Der.Tlv(0x02, new byte[] { 1 }),
                Der.Seq(cert.IssuerName.RawData, Der.Tlv(0x02, serial)),
                digestAlg,
                Der.Tlv(0xA0, attrContent),
                Der.Seq(Der.Oid("1.2.840.113549.1.1.1"), Der.Null()),
                Der.Tlv(0x04, signature));
            var certs = new List<byte[]>();
            if (certInclude != 0)
                certs.Add(cert.RawData);
            if (certInclude == 2)
                for (var issuer = stores.IssuerOf(cert); issuer != null; issuer = stores.IssuerOf(issuer))
                    certs.Add(issuer.RawData);
            var signedData = Der.Seq(
                Der.Tlv(0x02, new byte[] { 1 }),
                Der.Tlv(0x31, digestAlg),
                Der.Seq(Der.Oid("1.2.840.113549.1.7.1")),
                certs.Count > 0 ? Der.Tlv(0xA0, Der.Concat(certs.ToArray())) : new byte[0],
                Der.Tlv(0x31, signerInfo));
            return Der.Seq(Der.Oid("1.2.840.113549.1.7.2"), Der.Tlv(0xA0, signedData));
        }

        // The signer's certificate: from the signature, else from the stores (NeedCertException when missing).
        X509Certificate2 SignerCert(SignerInfo signer)
        {
            if (signer.Certificate != null)
                return signer.Certificate;
            var id = signer.SignerIdentifier.Value as X509IssuerSerial?;
            if (id == null)
                throw new ServiceError("Сертификат подписи не указан по издателю и номеру");
            return stores.Find(id.Value.SerialNumber + id.Value.IssuerName).Cert;
        }

        Dictionary<string, object> Check(SignerInfo signer, bool hasContent)
        {
            var cert = SignerCert(signer);
            var result = new Dictionary<string, object>();
            if (!hasContent)
            {
                result["SignatureVerifyResult"] = NoVerify;
                result["SignatureVerifyResultString"] = "Подпись не проверена: нет подписанных данных";
            }
            else
            {
                try
                {
                    signer.CheckSignature(new X509Certificate2Collection(cert), true);
                    result["SignatureVerifyResult"] = 0;
                    result["SignatureVerifyResultString"] = "Подпись верна";
                }
                catch (CryptographicException e)
                {
                    result["SignatureVerifyResult"] = BadSignature;
                    result["SignatureVerifyResultString"] = "Подпись неверна: " + e.Message;
                }
            }
            string text;
            result["CertificateVerifyResult"] = (int)stores.Validate(cert, out text);
            result["CertificateVerifyResultString"] = text;
            return result;
        }

        static bool HasContent(SignedCms cms)
        {
            return cms.ContentInfo.Content != null && cms.ContentInfo.Content.Length > 0;
        }

        // The first failing result among the signers and their countersigners, else the first signer's.
        public Dictionary<string, object> Verify(byte[] signature, byte[] content, out byte[] signedContent)
        {
            var cms = Decode(signature, content);
            signedContent = cms.ContentInfo.Content;
            var results = AllSigners(cms.SignerInfos).Select(s => Check(s, HasContent(cms))).ToList();
            if (results.Count == 0)
                throw new ServiceError("В подписи нет подписантов");
            return results.FirstOrDefault(r => (int)r["SignatureVerifyResult"] != 0)
                ?? results.FirstOrDefault(r => (int)r["CertificateVerifyResult"] != 0)
                ?? results[0];
        }

        static IEnumerable<SignerInfo> AllSigners(SignerInfoCollection signers)
        {
            foreach (SignerInfo s in signers)
            {
                yield return s;
                foreach (var c in AllSigners(s.CounterSignerInfos))
                    yield return c;
            }
        }

        public object[] SignInfo(byte[] signature, byte[] content)
        {
            var cms = Decode(signature, content);
            return Infos(cms.SignerInfos, HasContent(cms), HasContent(cms) && content == null, "");
        }

        object[] Infos(SignerInfoCollection signers, bool hasContent, bool attached, string prefix)
        {
            var result = new List<object>();
            for (int i = 0; i < signers.Count; i++)
            {
                var s = signers[i];
                var cert = SignerCert(s);
                var time = Attribute<Pkcs9SigningTime>(s, "1.2.840.113549.1.9.5");
                var utc = time == null ? DateTime.MinValue : time.SigningTime.Kind == DateTimeKind.Local ? time.SigningTime.ToUniversalTime() : time.SigningTime;
                var comment = Attribute<Pkcs9DocumentDescription>(s, "1.3.6.1.4.1.311.88.2.2");
                var uri = Attribute<Pkcs9DocumentName>(s, "1.3.6.1.4.1.311.88.2.1");
                var id = prefix + i;
                result.Add(new Dictionary<string, object>
                {
                    { "SignId", id },
                    // A countersignature signs the signer's signature, which is always there.
                    { "VerifyResultEx", Check(s, hasContent || prefix != "") },
                    { "Uri", uri == null ? "" : uri.DocumentName },
                    { "Comment", comment == null ? "" : comment.DocumentDescription },
                    { "SignTime", DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToLocalTime().ToString(TimeFormat, CultureInfo.InvariantCulture) },
                    { "SignTimeUTC", utc.ToString(TimeFormat, CultureInfo.InvariantCulture) },
                    { "SignCert", stores.CertInfo(cert, true, false) },
                    { "SignAlg", cert.PublicKey.Oid.Value },
                    { "HashAlg", s.DigestAlgorithm.Value },
                    { "IsAttached", attached },
                    { "CoSigners", Infos(s.CounterSignerInfos, true, attached, id + ".") },
                });
            }
            return result.ToArray();
        }

        static T Attribute<T>(SignerInfo signer, string oid) where T : Pkcs9AttributeObject, new()
        {
            foreach (var a in signer.SignedAttributes)
                if (a.Oid.Value == oid && a.Values.Count > 0)
                {
                    var value = new T();
                    value.CopyFrom(a.Values[0]);
                    return value;
                }
            return null;
        }

        public void PrintSignature(byte[] signature, byte[] content)
        {
            foreach (Dictionary<string, object> info in SignInfo(signature, content))
                Print(info, "");
        }

        static void Print(Dictionary<string, object> info, string indent)
        {
            var cert = (Dictionary<string, object>)info["SignCert"];
            var verify = (Dictionary<string, object>)info["VerifyResultEx"];
            Console.WriteLine("{0}Подпись {1}: {2}", indent, info["SignId"], cert["Description"]);
            Console.WriteLine("{0}  Время подписи: {1}", indent, info["SignTime"]);
            Console.WriteLine("{0}  Алгоритм хэширования: {1}", indent, info["HashAlg"]);
            Console.WriteLine("{0}  Комментарий: {1}", indent, info["Comment"]);
            Console.WriteLine("{0}  URI: {1}", indent, info["Uri"]);
            Console.WriteLine("{0}  Результат: {1}; {2}", indent, verify["SignatureVerifyResultString"], verify["CertificateVerifyResultString"]);
            foreach (Dictionary<string, object> co in (object[])info["CoSigners"])
                Print(co, indent + "  ");
        }

        // The data itself as the envelope's content (Mono's EnvelopedCms would wrap it in an OCTET STRING first):
        // AES-256-CBC, its key encrypted with RSA (PKCS#1 v1.5) for each recipient.
        public byte[] Encrypt(byte[] data, string senderCertId, string[] recipientCertIds)
        {
            if (!string.IsNullOrEmpty(senderCertId))
                stores.Find(senderCertId);
            if (recipientCertIds.Length == 0)
                throw new ServiceError("Не указаны получатели");
            var recipients = recipientCertIds.Select(id => stores.Find(id).Cert).ToArray();
            using (var aes = Aes.Create())
            {
                aes.KeySize = 256;
                var infos = recipients.Select(cert => Der.Seq(
                    Der.Tlv(0x02, new byte[] { 0 }),
                    Der.Seq(cert.IssuerName.RawData, Der.Tlv(0x02, cert.GetSerialNumber().Reverse().ToArray())),
                    Der.Seq(Der.Oid("1.2.840.113549.1.1.1"), Der.Null()),
                    Der.Tlv(0x04, cert.GetRSAPublicKey().Encrypt(aes.Key, RSAEncryptionPadding.Pkcs1))));
                var content = Der.Seq(
                    Der.Oid("1.2.840.113549.1.7.1"),
                    Der.Seq(Der.Oid("2.16.840.1.101.3.4.1.42"), Der.Tlv(0x04, aes.IV)),
                    Der.Tlv(0x80, aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length)));
                var envelope = Der.Seq(Der.Tlv(0x02, new byte[] { 0 }), Der.Tlv(0x31, Der.Concat(infos.OrderBy(i => i, Der.Order).ToArray())), content);
                return Der.Seq(Der.Oid("1.2.840.113549.1.7.3"), Der.Tlv(0xA0, envelope));
            }
        }

        static EnvelopedCms DecodeEnvelope(byte[] data)
        {
            var envelope = new EnvelopedCms();
            try
            {
                envelope.Decode(data);
            }
            catch (Exception e)
            {
                throw new ServiceError("Не удалось разобрать зашифрованные данные: " + e.Message);
            }
            return envelope;
        }

        static string RecipientId(RecipientInfo recipient)
        {
            var id = recipient.RecipientIdentifier.Value as X509IssuerSerial?;
            return id == null ? Convert.ToString(recipient.RecipientIdentifier.Value) : id.Value.SerialNumber + id.Value.IssuerName;
        }

        public string[] Recipients(byte[] data)
        {
            return DecodeEnvelope(data).RecipientInfos.Cast<RecipientInfo>().Select(RecipientId).ToArray();
        }

        // With the key of recipientCertId, or of any recipient the stores hold a key for when none is named.
        public byte[] Decrypt(byte[] data, string recipientCertId)
        {
            var envelope = DecodeEnvelope(data);
            var recipients = envelope.RecipientInfos.Cast<RecipientInfo>().ToList();
            StoreEntry entry;
            if (!string.IsNullOrEmpty(recipientCertId))
                entry = stores.FindWithKey(recipientCertId);
            else
                entry = stores.All().FirstOrDefault(e => e.HasKey && recipients.Any(r => RecipientId(r) == e.CertId));
            var recipient = entry == null ? null : recipients.FirstOrDefault(r => RecipientId(r) == entry.CertId);
            if (recipient == null)
                throw new ServiceError("Данные зашифрованы не для этого сертификата");
            // Mono's Decrypt would strip an OCTET STRING header from the content: the content key is taken
            // out and the content (still encrypted after Decode) decrypted here, AES or 3DES in CBC mode.
            var key = entry.Cert.GetRSAPrivateKey().Decrypt(recipient.EncryptedKey, RSAEncryptionPadding.Pkcs1);
            var algorithm = envelope.ContentEncryptionAlgorithm.Oid.Value;
            var oid = Der.Oid(algorithm);
            // The IV: the OCTET STRING after the algorithm's OID.
            int at = Enumerable.Range(0, data.Length - oid.Length).First(i => data.Skip(i).Take(oid.Length).SequenceEqual(oid)) + oid.Length;
            var iv = data.Skip(at + 2).Take(data[at + 1]).ToArray();
            var encrypted = envelope.ContentInfo.Content;
            using (var cipher = algorithm == "1.2.840.113549.3.7" ? (SymmetricAlgorithm)TripleDES.Create() : Aes.Create())
                return cipher.CreateDecryptor(key, iv).TransformFinalBlock(encrypted, 0, encrypted.Length);
        }

        // A hash algorithm by name or OID: SHA1, SHA256 (SHA-256), SHA384, SHA512, MD5.
        static HashAlgorithmName HashName(string name)
        {
            var n = name.ToUpperInvariant().Replace("-", "").Replace(" ", "");
            switch (n)
            {
                case "SHA1": case "1.3.14.3.2.26": return HashAlgorithmName.SHA1;
                case "SHA256": case "2.16.840.1.101.3.4.2.1": return HashAlgorithmName.SHA256;
                case "SHA384": case "2.16.840.1.101.3.4.2.2": return HashAlgorithmName.SHA384;
                case "SHA512": case "2.16.840.1.101.3.4.2.3": return HashAlgorithmName.SHA512;
                case "MD5": case "1.2.840.113549.2.5": return HashAlgorithmName.MD5;
            }
            throw new ServiceError("Алгоритм хэширования не поддерживается: " + name);
        }

        static HashAlgorithmName HashByLength(byte[] hash)
        {
            switch (hash.Length)
            {
                case 20: return HashAlgorithmName.SHA1;
                case 32: return HashAlgorithmName.SHA256;
                case 48: return HashAlgorithmName.SHA384;
                case 64: return HashAlgorithmName.SHA512;
            }
            throw new ServiceError("Неизвестная длина хэша: " + hash.Length);
        }

        public static byte[] Hash(byte[] data, string hashAlg)
        {
            using (var h = HashAlgorithm.Create(HashName(hashAlg).Name))
                return h.ComputeHash(data);
        }

        // The hash of the certificate's signature algorithm; SHA256 without a certificate.
        public string HashOfCert(string certId)
        {
            if (string.IsNullOrEmpty(certId))
                return "SHA256";
            switch (stores.Find(certId).Cert.SignatureAlgorithm.Value)
            {
                case "1.2.840.113549.1.1.5": return "SHA1";
                case "1.2.840.113549.1.1.12": return "SHA384";
                case "1.2.840.113549.1.1.13": return "SHA512";
                default: return "SHA256";
            }
        }

        // PKCS#1 v1.5 signature of the data (hash named or the certificate's) or of a ready hash.
        public byte[] SignRaw(byte[] data, string certId, string hashAlg, bool isHash)
        {
            var rsa = stores.FindWithKey(certId).Cert.GetRSAPrivateKey();
            return isHash
                ? rsa.SignHash(data, HashByLength(data), RSASignaturePadding.Pkcs1)
                : rsa.SignData(data, HashName(hashAlg ?? HashOfCert(certId)), RSASignaturePadding.Pkcs1);
        }

        public Dictionary<string, object> VerifyRaw(byte[] data, byte[] signature, string certId, string hashAlg)
        {
            var cert = stores.Find(certId).Cert;
            bool ok = signature != null && cert.GetRSAPublicKey().VerifyData(data, signature, HashName(hashAlg ?? HashOfCert(certId)), RSASignaturePadding.Pkcs1);
            string text;
            return new Dictionary<string, object>
            {
                { "SignatureVerifyResult", ok ? 0 : BadSignature },
                { "SignatureVerifyResultString", ok ? "Подпись верна" : "Подпись неверна" },
                { "CertificateVerifyResult", (int)stores.Validate(cert, out text) },
                { "CertificateVerifyResultString", text },
            };
        }
    }

    /// <summary>Just enough DER to build a CMS SignedData around a given hash and an EnvelopedData.</summary>
    static class Der
    {
        public static readonly Comparer<byte[]> Order = Comparer<byte[]>.Create((a, b) =>
        {
            for (int i = 0; i < Math.Min(a.Length, b.Length); i++)
                if (a[i] != b[i]) return a[i].CompareTo(b[i]);
            return a.Length.CompareTo(b.Length);
        });

        public static byte[] Concat(params byte[][] parts)
        {
            return parts.SelectMany(p => p).ToArray();
        }

        public static byte[] Tlv(byte tag, byte[] content)
        {
            var length = new List<byte>();
            if (content.Length < 0x80)
                length.Add((byte)content.Length);
            else
            {
                for (int n = content.Length; n > 0; n >>= 8)
                    length.Insert(0, (byte)n);
                length.Insert(0, (byte)(0x80 | length.Count));
            }
            return Concat(new[] { tag }, length.ToArray(), content);
        }

        public static byte[] Seq(params byte[][] parts) { return Tlv(0x30, Concat(parts)); }

        public static byte[] Null() { return new byte[] { 5, 0 }; }

        public static byte[] Oid(string oid)
        {
            var arcs = oid.Split('.').Select(ulong.Parse).ToArray();
            var bytes = new List<byte> { (byte)(arcs[0] * 40 + arcs[1]) };
            foreach (var arc in arcs.Skip(2))
            {
                var chunk = new List<byte> { (byte)(arc & 0x7F) };
                for (var v = arc >> 7; v > 0; v >>= 7)
                    chunk.Insert(0, (byte)(0x80 | (v & 0x7F)));
                bytes.AddRange(chunk);
            }
            return Tlv(0x06, bytes.ToArray());
        }

        public static byte[] Attribute(string oid, byte[] value)
        {
            return Seq(Oid(oid), Tlv(0x31, value));
        }
    }
}
