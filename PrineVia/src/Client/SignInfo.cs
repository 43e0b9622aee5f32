/*
 * Builds a SignInfo from the dictionary that a service response decodes to, casting each value to
 * its expected type. Nested verify results, certificate data and extensions are parsed by their
 * own ParseDictionary methods, and co-signers are parsed recursively by this method.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace PrineVia.Client
{
    /// <summary>
    /// Информация о подписи документа, заполняется из ответа сервиса.
    /// </summary>
    public class SignInfo
    {
        public VerifyResult VerifyResult { get; set; }
        public string SignId { get; set; }
        public string Comment { get; set; }
        public string Uri { get; set; }
        public DateTime SignTime { get; set; }
        public DateTime SignTimeUTC { get; set; }
        public Oid SignAlg { get; set; }
        public Oid HashAlg { get; set; }
        public CertInfo SignCert { get; set; }
        public SignInfo[] CoSigners { get; set; }
        public BellariaCMSSignatureExtension[] Extensions { get; set; }
        /// <summary>
        /// исходный ответ сервиса
        /// </summary>
        public Dictionary<string, object> SourceDictionary { get; set; }

        public bool IsAttached { get; set; }

        /// <summary>
        /// Parse dictionary into the SignInfo
        /// </summary>
        internal static SignInfo ParseDictionary(Dictionary<string, object> dictionary)
        {
            // SignId, VerifyResultEx, Uri, Comment, SignTime, SignTimeUTC, SignCert, SignAlg,
            // HashAlg and IsAttached are read unconditionally, so a missing key throws
            // KeyNotFoundException and a value of another type throws InvalidCastException.
            var result = new SignInfo();
            result.SignId = (string)dictionary["SignId"];
            result.VerifyResult = VerifyResult.ParseDictionary((Dictionary<string, object>)dictionary["VerifyResultEx"]);
            result.Uri = ((string)dictionary["Uri"]);
            result.Comment = ((string)dictionary["Comment"]);
            // DateTime.Parse reads the string using the current culture's formats.
            result.SignTime = DateTime.Parse((string)dictionary["SignTime"]);
            result.SignTimeUTC = DateTime.Parse((string)dictionary["SignTimeUTC"]);
            result.SignCert = CertInfo.ParseDictionary((Dictionary<string, object>)dictionary["SignCert"]);
            result.SignAlg = new Oid((string)dictionary["SignAlg"]);
            result.HashAlg = new Oid((string)dictionary["HashAlg"]);
            // CoSigners and Extensions are optional, and when absent the properties stay null;
            // otherwise each value is converted to object[] and written back into the dictionary
            // before parsing.
            if (dictionary.ContainsKey("CoSigners"))
            {
                dictionary["CoSigners"] = BellariaClient.ResultArrayToObjectArray(dictionary["CoSigners"]);
                var coSigners = (object[])dictionary["CoSigners"];
                result.CoSigners = coSigners.Select(p => ParseDictionary((Dictionary<string, object>)p)).ToArray();
            }
            if (dictionary.ContainsKey("Extensions"))
            {
                dictionary["Extensions"] = BellariaClient.ResultArrayToObjectArray(dictionary["Extensions"]);
                var extensions = (object[])dictionary["Extensions"];
                result.Extensions = extensions.Select(p => BellariaCMSSignatureExtension.ParseDictionary((Dictionary<string, object>)p)).ToArray();
            }
            // The parsed times replace the strings in the dictionary, so SourceDictionary, which
            // is the same object the caller passed, holds DateTime values and converted arrays
            // rather than the raw response.
            dictionary["SignTimeUTC"] = result.SignTimeUTC;
            dictionary["SignTime"] = result.SignTime;

            result.SourceDictionary = dictionary;

            result.IsAttached = (bool)(dictionary["IsAttached"]);

            return result;
        }
    }
}
