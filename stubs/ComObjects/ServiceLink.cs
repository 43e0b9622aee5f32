// Shared part of the EOSPKILib and EOSCrypto stand-ins: the link to the crypto service through
// PrineVia's BellariaClient, the process-wide current stores, the mapping of failures onto the
// COM errors the callers check, and the few CMS layout steps (attached/detached) done locally.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using PrineVia;
using PrineVia.Client;
using Scripting;

namespace ComObjects
{
    internal static class ServiceLink
    {
        public const int E_FAIL = unchecked((int)0x80004005);
        public const int FacilityBellaria = unchecked((int)0x80C80000);
        public const int E_NOKEY = 16304;

        /// <summary>
        /// Stores beyond the client's own sscu/sslm "MY" ones, set by any PKI object's
        /// SetCurrentStore and used by every PKI and Crypto2 object of the process.
        /// </summary>
        public static CarmaStoreNameAddress[] CurrentStores = new CarmaStoreNameAddress[0];

        /// <summary>
        /// Client at the init string's SERVER (or the client's default address) carrying the
        /// init string's other values; pings the service and throws when it does not answer.
        /// </summary>
        public static BellariaClient Connect(string initString)
        {
            BellariaClient client = new BellariaClient();
            client.Init(initString ?? "");
            return client;
        }

        public static BellariaClient WithStores(BellariaClient client)
        {
            if (client == null)
                client = new BellariaClient();
            client.SetStores(CurrentStores);
            return client;
        }

        /// <summary>
        /// COMException for a failure: NeedCertException gives "NEED &lt;certId&gt; …" with the
        /// service's code 16104; any other error answer gives 0x80C80000 | code, code being the
        /// operation's (the client passes on only the service's message); a service that does not
        /// answer, or any other failure, gives E_FAIL.
        /// </summary>
        public static COMException Fail(Exception e, BellariaClient client, int code)
        {
            if (e is COMException)
                return (COMException)e;
            if (e is NeedCertException)
                return new COMException("NEED " + ((NeedCertException)e).NeedCertId + " " + e.Message,
                                        FacilityBellaria | BellariaServiceException.BELLARIA_E_FINDCERT);
            if (e is BellariaServiceException && client != null && client.PingService(false, out _))
                return new COMException(e.Message, FacilityBellaria | code);
            return new COMException(e.Message, E_FAIL);
        }

        public static void Put(Dictionary dict, string key, object value)
        {
            object k = key;
            object v = value;
            dict.Add(ref k, ref v);
        }

        public static string Get(object dict, string key)
        {
            return dict == null ? "" : Convert.ToString(((Scripting.IDictionary)dict)[key]);
        }

        /// <summary>{countKey: n, itemKey1…itemKeyN: items}</summary>
        public static Dictionary List(string countKey, string itemKey, IEnumerable<object> items)
        {
            Dictionary dict = new DictionaryClass();
            object[] all = items.ToArray();
            Put(dict, countKey, all.Length);
            for (int i = 0; i < all.Length; i++)
                Put(dict, itemKey + (i + 1), all[i]);
            return dict;
        }

        /// <summary>
        /// A service reply dictionary as nested Scripting dictionaries: same keys, arrays as
        /// {Count, &lt;key without its final s&gt;1…N} (Extensions as Count, Extension1…N).
        /// </summary>
        public static object ToScripting(object value, string key)
        {
            if (value is IDictionary<string, object>)
            {
                Dictionary dict = new DictionaryClass();
                foreach (KeyValuePair<string, object> kv in (IDictionary<string, object>)value)
                    Put(dict, kv.Key, ToScripting(kv.Value, kv.Key));
                return dict;
            }
            if (value is IList && !(value is byte[]))
                return List("Count", key.TrimEnd('s'), ((IList)value).Cast<object>().Select(v => ToScripting(v, "")));
            return value;
        }

        /// <summary>Cert dictionary: the service's CertInfo keys plus "CertID".</summary>
        public static Dictionary CertDict(CertInfo info)
        {
            Dictionary dict = (Dictionary)ToScripting(info.SourceDictionary, "");
            if (!info.SourceDictionary.ContainsKey("CertID"))
                Put(dict, "CertID", info.CertId);
            return dict;
        }

        /// <summary>
        /// Signature dictionary: the service's SignInfo keys, "VerifyResult" ("DONE Valid" …) and
        /// CoSigners as {SignInfoCount, SignInfo1…N} of signature dictionaries.
        /// </summary>
        public static Dictionary SignDict(SignInfo info)
        {
            Dictionary dict = new DictionaryClass();
            foreach (KeyValuePair<string, object> kv in info.SourceDictionary)
                Put(dict, kv.Key, kv.Key == "CoSigners" ? List("SignInfoCount", "SignInfo", info.CoSigners.Select(c => SignDict(c)))
                                                        : ToScripting(kv.Value, kv.Key));
            Put(dict, "VerifyResult", info.VerifyResult.ToTechnicalResultString());
            return dict;
        }

        /// <summary>The file's CMS bytes: DER as is, Base64 text decoded.</summary>
        public static byte[] ReadCms(string fileName)
        {
            byte[] bytes = File.ReadAllBytes(fileName);
            if (bytes.Length == 0 || bytes[0] == 0x30)
                return bytes;
            try
            {
                return Convert.FromBase64String(Encoding.ASCII.GetString(bytes));
            }
            catch (FormatException)
            {
                return bytes;
            }
        }

        public static bool IsBase64File(string fileName)
        {
            byte[] bytes = File.ReadAllBytes(fileName);
            return bytes.Length > 0 && bytes[0] != 0x30;
        }

        public static void Write(string fileName, byte[] data, bool base64)
        {
            File.WriteAllBytes(fileName, base64 ? Encoding.ASCII.GetBytes(Convert.ToBase64String(data)) : data);
        }

        // ---- CMS SignedData layout: ContentInfo { signedData OID, [0] SignedData { version,
        // digestAlgorithms, encapContentInfo { eContentType, [0] eContent? }, … } } (DER only) ----

        static readonly byte[] SignedDataOid = { 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x07, 0x02 };

        /// <summary>Whether the signature carries its content (eContent present).</summary>
        public static bool IsAttached(byte[] cms)
        {
            return Items(SignedData(cms)[2]).Count > 1;
        }

        /// <summary>The signature with its content replaced: null drops it (detached).</summary>
        public static byte[] WithContent(byte[] cms, byte[] content)
        {
            List<byte[]> sd = SignedData(cms);
            byte[] type = Items(sd[2])[0];
            sd[2] = content == null ? Make(0x30, type) : Make(0x30, type, Make(0xA0, Make(0x04, content)));
            return Make(0x30, SignedDataOid, Make(0xA0, Make(0x30, sd.ToArray())));
        }

        static List<byte[]> SignedData(byte[] cms)
        {
            List<byte[]> ci = Items(cms);
            if (cms.Length == 0 || cms[0] != 0x30 || ci.Count < 2 || !ci[0].SequenceEqual(SignedDataOid))
                throw new FormatException("Файл не является подписью CMS");
            return Items(Items(ci[1])[0]);
        }

        /// <summary>End of the element at pos; start and length of its contents.</summary>
        static int Element(byte[] b, int pos, out int start, out int length)
        {
            if (pos + 2 > b.Length || b[pos + 1] == 0x80)
                throw new FormatException("Файл не является подписью CMS");
            int p = pos + 2;
            length = b[pos + 1];
            if (length > 0x80)
            {
                int n = length & 0x7F;
                length = 0;
                while (n-- > 0)
                    length = (length << 8) | b[p++];
            }
            start = p;
            if (start + length > b.Length)
                throw new FormatException("Файл не является подписью CMS");
            return start + length;
        }

        static List<byte[]> Items(byte[] element)
        {
            int start, length;
            Element(element, 0, out start, out length);
            List<byte[]> items = new List<byte[]>();
            for (int p = start; p < start + length; )
            {
                int end = Element(element, p, out _, out _);
                items.Add(element.Skip(p).Take(end - p).ToArray());
                p = end;
            }
            return items;
        }

        static byte[] Make(byte tag, params byte[][] items)
        {
            byte[] content = items.SelectMany(i => i).ToArray();
            List<byte> result = new List<byte> { tag };
            if (content.Length < 0x80)
                result.Add((byte)content.Length);
            else
            {
                byte[] len = BitConverter.GetBytes(content.Length).Reverse().SkipWhile(x => x == 0).ToArray();
                result.Add((byte)(0x80 | len.Length));
                result.AddRange(len);
            }
            result.AddRange(content);
            return result.ToArray();
        }
    }
}
