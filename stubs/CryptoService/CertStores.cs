// Stand-in for the crypto service's certificate stores: folders <root>/<location>/<name>/ (location "sscu" or
// "sslm") holding .cer/.crt/.der/.pem certificates and .pfx files with their key (empty password).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace CryptoService
{
    /// <summary>One certificate file in a store.</summary>
    class StoreEntry
    {
        public X509Certificate2 Cert;
        public string Location;
        public string Store;
        public bool HasKey { get { return Cert.HasPrivateKey; } }
        public string CertId { get { return CertStores.CertId(Cert); } }
    }

    /// <summary>A certificate the stores lack: answered with errorCode 16104 and needCertId.</summary>
    class NeedCertException : Exception
    {
        public readonly string CertId;
        public NeedCertException(string certId) : base("Сертификат не найден в хранилищах: " + certId) { CertId = certId; }
    }

    class CertStores
    {
        static readonly string[] CertExtensions = { ".cer", ".crt", ".der", ".pem" };
        readonly string root;
        readonly object sync = new object();

        public CertStores(string root)
        {
            this.root = root;
            Directory.CreateDirectory(root);
        }

        // As 001's CertInfo builds it: Serial + Issuer, no separator.
        public static string CertId(X509Certificate2 cert)
        {
            return cert.SerialNumber + cert.Issuer;
        }

        public string[] StoreNames(string location)
        {
            var dir = Path.Combine(root, location ?? "");
            return Directory.Exists(dir) ? Directory.GetDirectories(dir).Select(Path.GetFileName).OrderBy(n => n).ToArray() : new string[0];
        }

        // The store folder, matched without case as Windows store names are; created when asked for.
        public string StoreDir(string location, string name, bool create)
        {
            var locationDir = Path.Combine(root, string.IsNullOrEmpty(location) ? "sscu" : location);
            var found = Directory.Exists(locationDir)
                ? Directory.GetDirectories(locationDir).FirstOrDefault(d => string.Equals(Path.GetFileName(d), name, StringComparison.OrdinalIgnoreCase))
                : null;
            if (found == null && create)
                found = Directory.CreateDirectory(Path.Combine(locationDir, name)).FullName;
            return found;
        }

        public List<StoreEntry> All()
        {
            lock (sync)
            {
                var result = new List<StoreEntry>();
                foreach (var locationDir in Directory.GetDirectories(root))
                    foreach (var storeDir in Directory.GetDirectories(locationDir))
                        result.AddRange(Load(Path.GetFileName(locationDir), storeDir));
                return result;
            }
        }

        public List<StoreEntry> InStore(string location, string name)
        {
            lock (sync)
            {
                var dir = StoreDir(location, name, false);
                return dir == null ? new List<StoreEntry>() : Load(location, dir);
            }
        }

        // Loaded files by path, kept while the file's time and size stay the same.
        readonly Dictionary<string, Tuple<DateTime, long, X509Certificate2>> loaded = new Dictionary<string, Tuple<DateTime, long, X509Certificate2>>();

        List<StoreEntry> Load(string location, string storeDir)
        {
            var result = new List<StoreEntry>();
            foreach (var file in Directory.GetFiles(storeDir).OrderBy(f => f, StringComparer.Ordinal))
            {
                var ext = Path.GetExtension(file).ToLowerInvariant();
                var info = new FileInfo(file);
                Tuple<DateTime, long, X509Certificate2> known;
                if (loaded.TryGetValue(file, out known) && known.Item1 == info.LastWriteTimeUtc && known.Item2 == info.Length)
                {
                    result.Add(new StoreEntry { Cert = known.Item3, Location = location, Store = Path.GetFileName(storeDir) });
                    continue;
                }
                try
                {
                    X509Certificate2 cert;
                    if (ext == ".pfx" || ext == ".p12")
                        cert = new X509Certificate2(file, "", X509KeyStorageFlags.Exportable);
                    else if (CertExtensions.Contains(ext))
                        cert = new X509Certificate2(file);
                    else
                        continue;
                    loaded[file] = Tuple.Create(info.LastWriteTimeUtc, info.Length, cert);
                    result.Add(new StoreEntry { Cert = cert, Location = location, Store = Path.GetFileName(storeDir) });
                }
                catch (Exception e)
                {
                    Console.WriteLine("Store: {0}: {1}", file, e.Message);
                }
            }
            return result;
        }

        // The entry for certId, one with its key first; NeedCertException when the stores lack it.
        public StoreEntry Find(string certId)
        {
            var found = All().Where(e => e.CertId == certId).OrderBy(e => e.HasKey ? 0 : 1).FirstOrDefault();
            if (found == null)
                throw new NeedCertException(certId);
            return found;
        }

        public StoreEntry FindWithKey(string certId)
        {
            var entry = Find(certId);
            if (!entry.HasKey)
                throw new ServiceError("Нет закрытого ключа для сертификата " + certId);
            return entry;
        }

        public X509Certificate2Collection AllCertificates()
        {
            return new X509Certificate2Collection(All().Select(e => e.Cert).ToArray());
        }

        // Writes a certificate (.cer) or a certificate with its key (.pfx, empty password) into a store.
        public void Add(string location, string name, X509Certificate2 cert)
        {
            lock (sync)
            {
                var dir = StoreDir(location, name, true);
                var cn = cert.GetNameInfo(X509NameType.SimpleName, false);
                var baseName = new string((cn + "_" + cert.SerialNumber).Select(c => char.IsLetterOrDigit(c) || c == '_' ? c : '_').ToArray());
                if (cert.HasPrivateKey)
                    File.WriteAllBytes(Path.Combine(dir, baseName + ".pfx"), cert.Export(X509ContentType.Pfx, ""));
                else
                    File.WriteAllBytes(Path.Combine(dir, baseName + ".cer"), cert.RawData);
            }
        }

        // Chain check against the stores: the chain must end at a certificate of a "Root" store.
        public X509ChainStatusFlags Validate(X509Certificate2 cert, out string text)
        {
            var all = All();
            var chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
            chain.ChainPolicy.ExtraStore.AddRange(all.Select(e => e.Cert).ToArray());
            chain.Build(cert);
            var flags = X509ChainStatusFlags.NoError;
            foreach (X509ChainElement element in chain.ChainElements)
                foreach (var status in element.ChainElementStatus)
                    flags |= status.Status;
            var top = chain.ChainElements[chain.ChainElements.Count - 1].Certificate;
            bool trusted = top.Subject == top.Issuer && all.Any(e => e.Store.Equals("Root", StringComparison.OrdinalIgnoreCase) && e.Cert.Thumbprint == top.Thumbprint);
            flags &= ~X509ChainStatusFlags.UntrustedRoot;
            if (!trusted)
                flags |= top.Subject == top.Issuer ? X509ChainStatusFlags.UntrustedRoot : X509ChainStatusFlags.PartialChain;
            if (DateTime.Now < cert.NotBefore || DateTime.Now > cert.NotAfter)
                flags |= X509ChainStatusFlags.NotTimeValid;
            text = flags == X509ChainStatusFlags.NoError ? "Сертификат действителен" : "Сертификат недействителен: " + flags;
            return flags;
        }

        // The issuer's certificate from the stores, or null (also for a self-signed certificate).
        public X509Certificate2 IssuerOf(X509Certificate2 cert)
        {
            if (cert.Subject == cert.Issuer)
                return null;
            return All().Select(e => e.Cert).FirstOrDefault(c => c.Subject == cert.Issuer);
        }

        // The CertInfo dictionary 001's CertInfo.ParseDictionary reads.
        public Dictionary<string, object> CertInfo(X509Certificate2 cert, bool checkValidity, bool hasKey, int depth = 0)
        {
            const string format = "yyyy-MM-dd HH:mm:ss";
            var info = new Dictionary<string, object>();
            info["Serial"] = cert.SerialNumber;
            info["Issuer"] = cert.Issuer;
            info["Description"] = cert.Subject;
            info["X500NameIssuer"] = cert.IssuerName.Name;
            info["X500NameDescription"] = cert.SubjectName.Name;
            info["ValidFrom"] = cert.NotBefore.ToString(format, CultureInfo.InvariantCulture);
            info["ValidFromUTC"] = cert.NotBefore.ToUniversalTime().ToString(format, CultureInfo.InvariantCulture);
            info["ValidTo"] = cert.NotAfter.ToString(format, CultureInfo.InvariantCulture);
            info["ValidToUTC"] = cert.NotAfter.ToUniversalTime().ToString(format, CultureInfo.InvariantCulture);
            info["HasPrivateKey"] = hasKey;
            if (checkValidity)
            {
                string text;
                info["ValidityNumber"] = (int)Validate(cert, out text);
                info["Validity"] = text;
            }
            info["Version"] = "V" + cert.Version;
            info["SignatureAlg"] = cert.SignatureAlgorithm.Value;
            info["PublicKeyAlg"] = cert.PublicKey.Oid.Value + " (" + cert.PublicKey.Oid.FriendlyName + ")";
            info["PublicKey"] = Hex(cert.PublicKey.EncodedKeyValue.RawData);
            info["PublicKeyParams"] = Hex(cert.PublicKey.EncodedParameters.RawData);
            info["SubjectTags"] = Tags(cert.SubjectName);
            info["IssuerTags"] = Tags(cert.IssuerName);
            info["RawData"] = Convert.ToBase64String(cert.RawData);
            var issuer = depth < 8 ? IssuerOf(cert) : null;
            if (issuer != null)
                info["IssuerCert"] = CertInfo(issuer, false, false, depth + 1);
            return info;
        }

        // "key=value\r\n" per name part, each key once.
        static string Tags(X500DistinguishedName name)
        {
            var seen = new HashSet<string>();
            var sb = new StringBuilder();
            foreach (var part in name.Decode(X500DistinguishedNameFlags.UseNewLines).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = part.IndexOf('=');
                if (eq <= 0) continue;
                var key = part.Substring(0, eq).Trim();
                if (seen.Add(key))
                    sb.Append(key).Append('=').Append(part.Substring(eq + 1).Trim().Replace("=", "")).Append("\r\n");
            }
            return sb.ToString();
        }

        static string Hex(byte[] data)
        {
            return BitConverter.ToString(data).Replace("-", "");
        }

        public static void Print(X509Certificate2 cert)
        {
            Console.WriteLine("Сертификат: {0}", CertId(cert));
            Console.WriteLine("  Субъект: {0}", cert.Subject);
            Console.WriteLine("  Издатель: {0}", cert.Issuer);
            Console.WriteLine("  Серийный номер: {0}", cert.SerialNumber);
            Console.WriteLine("  Действителен с {0:yyyy-MM-dd HH:mm:ss} по {1:yyyy-MM-dd HH:mm:ss}", cert.NotBefore, cert.NotAfter);
            Console.WriteLine("  Алгоритм подписи: {0}", cert.SignatureAlgorithm.FriendlyName ?? cert.SignatureAlgorithm.Value);
            Console.WriteLine("  Отпечаток: {0}", cert.Thumbprint);
        }
    }
}
