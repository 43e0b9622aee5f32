/*
 * Holds hash-algorithm OIDs, key names for service data collections, and two lookups that turn XML
 * signature algorithm URIs into service identifiers. GetHashAlgorithmNameFromUrl maps a digest or
 * signature-method URI to one of the OID constants, and BellariaHashAlgorithm uses it for URL
 * identifiers. GetHashAlgorithmUrlFromSignatureAlgorithmUrl maps a signature-method URI to its
 * digest URI, or to an OID for the belt cases. Both match strings exactly and return an empty
 * string for anything not listed.
 */
namespace PrineVia
{
    /// <summary>
    /// Класс-хранилище константных значений.
    /// </summary>
    internal static class BellariaUtils
    {
        #region ConstantValues

        #region Hash Algorithms

        /// <summary>
        /// These OIDs are the values the URL lookup returns and the form BellariaHashAlgorithm
        /// sends as its hash algorithm.
        /// </summary>
        public const string GostHashAlg = "1.2.643.2.2.9";

        public const string Gost34112012256HashAlg = "1.2.643.7.1.1.2.2";

        public const string Gost34112012512HashAlg = "1.2.643.7.1.1.2.3";

        public const string STB34101312011HashAlg = "1.2.112.0.2.0.34.101.31.81";

        public const string STB34101312007HashAlg = "1.3.6.1.4.1.12656.1.42";

        public const string SHA1HashAlg = "1.3.14.3.2.26";

        public const string SHA256HashAlg = "2.16.840.1.101.3.4.2.1";

        public const string SHA384HashAlg = "2.16.840.1.101.3.4.2.2";

        public const string SHA512HashAlg = "2.16.840.1.101.3.4.2.3";

        /// <summary>
        /// No URL in the lookup below returns MD2HashAlg or MD4HashAlg.
        /// </summary>
        public const string MD2HashAlg = "1.2.840.113549.2.2";

        public const string MD4HashAlg = "1.2.840.113549.2.4";

        public const string MD5HashAlg = "1.2.840.113549.2.5";
        #endregion

        #region Стандартные ключи коллекций данных, получаемых и возвращаемых сервисом BELLARIA.

        /// <summary>
        /// Наименование хранилища, возвращаемое BELLARIA.
        /// </summary>
        public const string StoreNameKey = "StoreName";

        /// <summary>
        /// Размещение хранилища, возвращаемое BELLARIA.
        /// </summary>
        public const string StoreLocationKey = "StoreLocation";

        /// <summary>
        /// Адрес хранилища, возвращаемый BELLARIA.
        /// </summary>
        public const string StoreAddressKey = "StoreAddress";

        /// <summary>
        /// Количество.
        /// </summary>
        public const string CountKey = "Count";

        /// <summary>
        /// Количество сертификатов.
        /// </summary>
        public const string CertCountKey = "CertCount";

        /// <summary>
        /// Количество информации о сертификатах.
        /// </summary>
        public const string CertInfoCountKey = "CertInfoCount";

        /// <summary>
        /// Идентификатор сертификата.
        /// </summary>
        public const string CertIDKey = "CertID";

        /// <summary>
        /// Информация о сертификате.
        /// </summary>
        public const string CertInfoKey = "CertInfo";

        /// <summary>
        /// Количество хранилищ.
        /// </summary>
        public const string StoreCountKey = "StoreCount";

        /// <summary>
        /// Хранилище.
        /// </summary>
        public const string StoreKey = "Store";

        /// <summary>
        /// Дополнительное хранилище.
        /// </summary>
        public const string AdditionalStoreKey = "AdditionalStore";

        /// <summary>
        /// Дополнительные хранилища.
        /// </summary>
        public const string AdditionalStoresKey = "AdditionalStores";

        /// <summary>
        /// Ключ временного хранилища.
        /// </summary>
        public const string BellariaTempStoreKey = "BELLARIATempStore";

        #endregion
        #endregion

        #region Methods
        /// <summary>
        /// Matching is exact and case-sensitive, and a null URL falls to the default.
        /// Signature-method URIs are accepted as well as digest URIs, and each maps to its digest
        /// OID. Example: the rsa-sha256 URI returns SHA256HashAlg.
        /// </summary>
        public static string GetHashAlgorithmNameFromUrl(string url)
        {

            switch (url)
            {
                //gost
                case "urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr34112012-256": return Gost34112012256HashAlg;
                case "urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr34112012-512": return Gost34112012512HashAlg;
                case "urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr3411":
                case "http://www.w3.org/2001/04/xmldsig-more#gostr3411":
                case "http://www.w3.org/2001/04/xmldsig-more#gostr34102001-gostr3411":
                // Four URIs, in digest and combined signature forms, all give the same OID.
                case "urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr34102001-gostr3411": return GostHashAlg;
                //sha1
                case "http://www.w3.org/2000/09/xmldsig#sha1":
                // The rsa-sha1 signature URI maps to the same OID as the sha1 digest URI.
                case "http://www.w3.org/2000/09/xmldsig#rsa-sha1": return SHA1HashAlg;
                //md5
                case "http://www.w3.org/2001/04/xmldsig-more#md5": return MD5HashAlg;
                //sha2
                case "http://www.w3.org/2001/04/xmlenc#sha256":
                case "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256": return SHA256HashAlg;
                // SHA-384 has only a digest URI entry.
                case "http://www.w3.org/2001/04/xmldsig-more#sha384": return SHA384HashAlg;
                case "http://www.w3.org/2001/04/xmlenc#sha512":
                case "http://www.w3.org/2001/04/xmldsig-more#rsa-sha512": return SHA512HashAlg;
                //belt2011
                case STB34101312011HashAlg:
                case "urn:EAEU:Digest:belt-hash256":
                case "urn:EAEU:Signature:bign-with-hbelt":
                case "urn:EAEU:Signature:bign-ibs-with-hbelt":
                // For the belt families the OIDs themselves are listed, so passing
                // STB34101312011HashAlg returns it unchanged. Other OIDs are not listed: passing
                // SHA1HashAlg returns an empty string.
                case "1.2.112.0.2.0.34.101.45.2.1": return STB34101312011HashAlg;
                //belt2007
                case STB34101312007HashAlg:
                case "1.3.6.1.4.1.12656.1.10":
                case "1.3.6.1.4.1.12656.1.37": return STB34101312007HashAlg;
                // An empty string, not null, signals an unknown URI; BellariaHashAlgorithm then
                // sets neither hashAlg nor senderCertId.
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Strips the signature part of a signature-method URI and returns the digest URI, which
        /// can then go to GetHashAlgorithmNameFromUrl. For the belt cases it returns an OID
        /// constant instead of a URI. GetHashAlgorithmNameFromUrl accepts those OIDs too, so the
        /// two calls still chain.
        /// </summary>
        public static string GetHashAlgorithmUrlFromSignatureAlgorithmUrl(string url)
        {
            switch (url)
            {
                //gost
                case "urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr34102012-gostr34112012-256": return "urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr34112012-256";
                case "urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr34102012-gostr34112012-512": return "urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr34112012-512";
                // Both GOST 2001 spellings keep their own prefix in the result.
                case "http://www.w3.org/2001/04/xmldsig-more#gostr34102001-gostr3411": return "http://www.w3.org/2001/04/xmldsig-more#gostr3411";
                case "urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr34102001-gostr3411": return "urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr3411";
                //sha1
                case  "http://www.w3.org/2000/09/xmldsig#rsa-sha1": return "http://www.w3.org/2000/09/xmldsig#sha1";
                //sha2
                case "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256": return "http://www.w3.org/2001/04/xmlenc#sha256";
                // No SHA-384 signature URI is listed here, so one returns empty.
                case "http://www.w3.org/2001/04/xmldsig-more#rsa-sha512": return "http://www.w3.org/2001/04/xmlenc#sha512";
                //belt 2011
                case "urn:EAEU:Signature:bign-with-hbelt":
                case "urn:EAEU:Signature:bign-ibs-with-hbelt":
                // These inputs return the digest OID directly, not a URI.
                case "1.2.112.0.2.0.34.101.45.2.1": return STB34101312011HashAlg;
                //belt2007
                case "1.3.6.1.4.1.12656.1.10":
                case "1.3.6.1.4.1.12656.1.37": return STB34101312007HashAlg;
                // Unknown signature URIs, including plain digest URIs, give an empty string.
                default: return string.Empty;
            }
        }

        #endregion
    }
}
