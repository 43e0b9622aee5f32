/*
 * Holds the fields of one certificate as reported by a service, built by ParseDictionary from a
 * string-keyed dictionary. ParseDictionary turns string values into typed ones (Oid, PublicKey,
 * DateTime, byte arrays, tag maps). It follows a nested IssuerCert entry recursively to build the
 * issuer chain. It also writes some converted values back into the dictionary and keeps that
 * dictionary as SourceDictionary. Expired combines the chain status flag with the UTC validity
 * dates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace PrineVia.Client
{
    public class CertInfo
    {
        /// <summary>
        /// ParseDictionary sets this to Serial followed directly by Issuer, with no separator.
        /// </summary>
        public string CertId { get; set; }

        /// <summary>
        /// Признак наличия закрытой части
        /// </summary>
        public Boolean HasPrivateKey { get; set; }
        /// <summary>
        /// Результат обработки сертификата службой
        /// </summary>
        public X509ChainStatusFlags ValidityStatus { get; set; }
        /// <summary>
        /// Описание результата в текстовом виде
        /// </summary>
        public String Validity { get; set; }
        /// <summary>
        /// Версия сертификата
        /// </summary>
        public int Version { get; set; }
        /// <summary>
        /// Серийный номер
        /// </summary>
        public String Serial { get; set; }
        /// <summary>
        /// Алгоритм подписи
        /// </summary>
        public Oid SignatureAlg { get; set; }        
        /// <summary>
        /// Открытый ключ
        /// </summary>
        public PublicKey PublicKey { get; set; }
        /// <summary>
        /// Алгоритм вычисления хэш значения открытого ключа
        /// </summary>
        public Oid[] HashAlgs { get; set; }
        /// <summary>
        /// Издатель
        /// </summary>
        public String Issuer { get; set; }
        /// <summary>
        /// Субъект
        /// </summary>
        public String Subject { get; set; }
        /// <summary>
        /// В кодировке X500
        /// </summary>
        public String X500Subject { get; set; }
        /// <summary>
        /// В кодировке X500
        /// </summary>
        public String X500NameIssuer { get; set; }
        /// <summary>
        /// Начало действия сертификата
        /// </summary>
        public DateTime ValidFrom { get; set; }
        /// <summary>
        /// Начало действия сертификата по Гринвичу
        /// </summary>
        public DateTime ValidFromUTC { get; set; }
        /// <summary>
        /// Окончание действия сертификата
        /// </summary>
        public DateTime ValidTo { get; set; }
        /// <summary>
        /// Окончание действия сертификата по Гринвичу
        /// </summary>
        public DateTime ValidToUTC { get; set; }

        /// <summary>
        /// True when the status has NotTimeValid, or the current UTC time is before ValidFromUTC or
        /// after ValidToUTC; it is recomputed on each read, so the same object can change from
        /// false to true over time.
        /// </summary>
        public Boolean Expired
        {
            get
            {
                return (ValidityStatus & X509ChainStatusFlags.NotTimeValid) == X509ChainStatusFlags.NotTimeValid
                        || ValidFromUTC > DateTime.UtcNow
                        || ValidToUTC < DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Издатель
        /// </summary>
        public CertInfo IssuerCert { get; set; }

        /// <summary>
        /// Двоичное представление сертификата 
        /// </summary>
        public byte[] RawData { get; set; }

        /// <summary>
        /// Исходный объект
        /// </summary>
        public Dictionary<String, Object> SourceDictionary { get; set; }
        /// <summary>
        /// Расширенные поля для субъекта.
        /// </summary>
        public Dictionary<String, String> SubjectTags { get; set; }
        /// <summary>
        /// Расширенные поля для издателя.
        /// </summary>
        public Dictionary<String, String> IssuerTags { get; set; }

        /// <summary>
        /// Keys checked with ContainsKey are optional. Serial, Issuer, Description, X500NameIssuer
        /// and the four ValidFrom/ValidTo keys are read directly, so a missing one throws
        /// KeyNotFoundException, and a value of another type fails its cast. The dictionary is
        /// modified in place.
        /// </summary>
        internal static CertInfo ParseDictionary(Dictionary<String, Object> dictionary)
        {
            var result = new CertInfo();

            if (dictionary.ContainsKey("HasPrivateKey"))
                result.HasPrivateKey = (Boolean)dictionary["HasPrivateKey"];

            if (dictionary.ContainsKey("Validity"))
                result.Validity = (String)dictionary["Validity"];

            if (dictionary.ContainsKey("ValidityNumber"))
            {
                var val = Convert.ToUInt64(dictionary["ValidityNumber"]);
                // A value of 16199 becomes an empty flag set; any other value is cast to int and
                // used as the flags.
                result.ValidityStatus = (X509ChainStatusFlags)((val == 16199UL) ? 0 : (int)val);
            }

            if (dictionary.ContainsKey("Version"))
                result.Version = Convert.ToInt32(((String)dictionary["Version"]).Remove(0, 1));

            result.Serial = (String)dictionary["Serial"];

            if (dictionary.ContainsKey("SignatureAlg"))
                result.SignatureAlg = new Oid((String)dictionary["SignatureAlg"]);


            if (dictionary.ContainsKey("PublicKeyAlg"))
            {
                String alg = (String)dictionary["PublicKeyAlg"];
                if (!String.IsNullOrEmpty(alg))
                {
                    // Only the text before " (" is used as the OID, e.g. "1.2.3 (name)" gives
                    // "1.2.3"; a value without " (" makes IndexOf return -1 and Substring throw.
                    var OIDPublicKeyAlgoritmm = new Oid(alg.Substring(0, alg.IndexOf(" (")));

                    // PublicKey and PublicKeyParams are strings turned into bytes by ConvertUtils,
                    // and they are read only when PublicKeyAlg is non-empty.
                    var keyValue = ConvertUtils.StringToByteArrayFastest((String)dictionary["PublicKey"]);
                    var parameters = ConvertUtils.StringToByteArrayFastest((String)dictionary["PublicKeyParams"]);
                    result.PublicKey = new PublicKey(OIDPublicKeyAlgoritmm,
                                                    new AsnEncodedData(OIDPublicKeyAlgoritmm, parameters),
                                                    new AsnEncodedData(OIDPublicKeyAlgoritmm, keyValue)
                                    );
                }
            }

            // Starts as an empty array, so HashAlgs is never null after parsing.
            result.HashAlgs = new Oid[] { };
            if (dictionary.ContainsKey("PublicKeyHashAlgs"))
            {
                String hashAlgs = (String)dictionary["PublicKeyHashAlgs"];
                if (!String.IsNullOrEmpty(hashAlgs))
                {
                    // One algorithm per CRLF-separated line, each cut down to its OID in the same
                    // way as the key algorithm.
                    var oids = hashAlgs.Split(new String[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    result.HashAlgs = oids.Select(p => new Oid(p.Substring(0, p.IndexOf(" (")))).ToArray();
                }
            }
            result.Issuer = (String)dictionary["Issuer"];
            result.Subject = (String)dictionary["Description"];

            result.CertId = result.Serial + result.Issuer;

            if (dictionary.ContainsKey("X500Description"))
                result.X500Subject = (String)dictionary["X500Description"];

            // Both keys fill X500Subject; when both are present, the X500NameDescription value is
            // the one kept.
            if (dictionary.ContainsKey("X500NameDescription"))
                result.X500Subject = (String)dictionary["X500NameDescription"];
            
            result.X500NameIssuer = (String)dictionary["X500NameIssuer"];

            if (dictionary.ContainsKey("SubjectTags"))
            {
                // Tags come either as a nested dictionary or as CRLF-separated name=value lines;
                // in the string case the parsed map is stored back into the dictionary in the
                // nested form.
                if (!(dictionary["SubjectTags"] is Dictionary<String, Object>))
                {
                    // The key is the text before the first '=' and the value is the text between
                    // the first and second '=', e.g. "CN=a=b" gives CN and a; a line without '='
                    // throws, and a repeated key makes ToDictionary throw.
                    result.SubjectTags = ((String)dictionary["SubjectTags"])
                                                    .Split(new String[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries)
                                                .ToDictionary(k => k.Split('=')[0],
                                                                k => k.Split('=')[1]);
                    dictionary["SubjectTags"] = result.SubjectTags.ToDictionary(k => k.Key, k => (Object)k.Value);

                }
                else
                    result.SubjectTags = ((Dictionary<String, Object>)dictionary["SubjectTags"])
                                                .ToDictionary(k => k.Key,
                                                                k => (String)k.Value);
            }

            if (dictionary.ContainsKey("IssuerTags"))
            {
                if (!(dictionary["IssuerTags"] is Dictionary<String, Object>))
                {
                    result.IssuerTags = ((String)dictionary["IssuerTags"])
                                                .Split(new String[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries)
                                            .ToDictionary(k => k.Split('=')[0],
                                                            k => k.Split('=')[1]);
                    dictionary["IssuerTags"] = result.IssuerTags.ToDictionary(k => k.Key, k => (Object)k.Value);
                }
                else
                    result.IssuerTags = ((Dictionary<String, Object>)dictionary["IssuerTags"])
                                                .ToDictionary(k => k.Key,
                                                                k => (String)k.Value);
            }
            // Parsed with the current culture's rules, because no format provider is passed.
            result.ValidFrom = DateTime.Parse((String)dictionary["ValidFrom"]);
            result.ValidFromUTC = DateTime.Parse((String)dictionary["ValidFromUTC"]);
            result.ValidTo = DateTime.Parse((String)dictionary["ValidTo"]);
            result.ValidToUTC = DateTime.Parse((String)dictionary["ValidToUTC"]);

            // Replaces the date strings in the dictionary with the parsed DateTime values, so
            // SourceDictionary holds typed dates.
            dictionary["ValidFrom"] = result.ValidFrom;
            dictionary["ValidFromUTC"] = result.ValidFromUTC;
            dictionary["ValidTo"] = result.ValidTo;
            dictionary["ValidToUTC"] = result.ValidToUTC;

            // RawData is expected in Base64.
            if (dictionary.ContainsKey("RawData"))
                result.RawData = Convert.FromBase64String((String)dictionary["RawData"]);

            // Recursion parses each level of the issuer chain the same way and changes each nested
            // dictionary too.
            if (dictionary.ContainsKey("IssuerCert"))
                result.IssuerCert = ParseDictionary((Dictionary<String, Object>)dictionary["IssuerCert"]);

            // Keeps the dictionary after the changes above, not a copy of it.
            result.SourceDictionary = dictionary;

            return result;
        }
    }
}
