/*
 * Computes a hash through the crypto service instead of locally, fitting the service into the
 * HashAlgorithm pattern. The constructor validates and stores the identifier and picks the
 * context. It then derives HashAlgOid or CertId in SetAlgs, and only after that creates the
 * stream-hash request object, setting its hash algorithm or sender certificate from those fields.
 * HashCore sends each block with final false, and HashFinal sends an empty final request whose
 * reply is the digest. All of them share the one request object held in streamObj.
 */
using PrineVia.PKI;
using System;
using System.IO;
using System.Security.Cryptography;

namespace PrineVia
{
    public class BellariaHashAlgorithm : HashAlgorithm
    {
        #region Properties
        /// <summary>
        /// Set by SetAlgs to the certificate's CertID for the Certificate type and to an empty
        /// string otherwise.
        /// </summary>
        public string CertId;
        /// <summary>
        /// Service hash identifier from SetAlgs: null for the Certificate type, and empty when a
        /// URL is not in the lookup table.
        /// </summary>
        public string HashAlgOid;

        /// <summary>
        /// Request object returned by the client; it is dynamic, so senderCertId and hashAlg are
        /// resolved at run time.
        /// </summary>
        dynamic streamObj = null;

        /// <summary>
        /// Defaults to the shared instance; the constructor replaces it only when given a non-null
        /// context.
        /// </summary>
        private BellariaCryptoServiceContext context = BellariaCryptoServiceContext.DefaultInstance;


        public BellariaCryptoServiceContext BellariaContext
        {
            get
            {
                return context;
            }
        }

        public BellariaHashAlgNameIdentifierType AlgorithmIdentifierType { get; private set; }

        public object AlgorithmIdentifier { get; private set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Инициализирует использование алгоритма хэширования, указанного через Uri
        /// </summary>
        /// <param name="algorithmIdentifierUrl">Uri</param>
        public BellariaHashAlgorithm(string algorithmIdentifierUrl)
            : this(BellariaHashAlgNameIdentifierType.Url, algorithmIdentifierUrl)
        {
        }

        /// <summary>
        /// Инициализирует использование алгоритма хэширования, указанного явно
        /// </summary>
        /// <param name="algorithmIdentifierType">Тип идентификатора алгоритма</param>
        /// <param name="algorithmIdentifier">Идентификатор алгоритма</param>
        public BellariaHashAlgorithm(BellariaHashAlgNameIdentifierType algorithmIdentifierType, object algorithmIdentifier, BellariaCryptoServiceContext cryptoContext = null)
        {
            // Certificate identifiers must be exactly BellariaX509Certificate, and a subclass is
            // rejected; every other type needs an exact, non-empty string. A null identifier with
            // a non-Certificate type fails on GetType with NullReferenceException.
            switch (algorithmIdentifierType)
            {
                case BellariaHashAlgNameIdentifierType.Certificate:
                    {
                        if (algorithmIdentifier == null)
                        {
                            throw new ArgumentException("Arg_EmptyOrNullString", "methodIdentifier can not be null value.");
                        }
                        if (!algorithmIdentifier.GetType().Equals(typeof(BellariaX509Certificate)))
                            throw new ArgumentException();
                        break;
                    }
                default:
                    {
                        if (!algorithmIdentifier.GetType().Equals(typeof(string)))
                            throw new ArgumentException();
                        if (string.IsNullOrEmpty(algorithmIdentifier.ToString()))
                        {
                            throw new ArgumentException("Arg_EmptyOrNullString", "methodIdentifier can not be null value.");
                        }
                        break;
                    }
            }
             

            // Stored before SetAlgs, which reads both properties.
            AlgorithmIdentifier = algorithmIdentifier;
            AlgorithmIdentifierType = algorithmIdentifierType;

            if (cryptoContext != null)
            {
                context = cryptoContext;
            }            

            // Must run before the request object is configured below, since those lines read
            // CertId and HashAlgOid.
            SetAlgs();
                        
            Initialize();
            streamObj = context.BellariaClient.GetRequestObjStream(Client.caMode.mode_streamhash);
            // The sender certificate is used only when no hash OID exists, and SetAlgs ensures
            // that for the Certificate type. An unknown URL gives empty values for both fields, so
            // neither member is set.
            if (!string.IsNullOrEmpty(CertId) && string.IsNullOrEmpty(HashAlgOid))
                streamObj.senderCertId = CertId;
            if (!string.IsNullOrEmpty(HashAlgOid))
                streamObj.hashAlg = HashAlgOid;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Nothing is reset here, so a later hash reuses the same request object.
        /// </summary>
        public override void Initialize()
        {
        }


        /// <summary>
        /// Each block is wrapped in a MemoryStream over just its slice and sent with final false;
        /// any reply in result is discarded.
        /// </summary>
        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            // An empty input array sends no request.
            if (array.Length == 0)
            {
                return;
            }

            #region BellariaCode

            using (var memory = new MemoryStream(array, ibStart, cbSize))
            {
                byte[] result = new byte[0];
                context.BellariaClient.RequestJsonBinStream(streamObj, memory, ref result, false);
            }
            #endregion
        }

        /// <summary>
        /// Sends an empty stream with final true; the client fills result with the digest through
        /// the ref argument.
        /// </summary>
        protected override byte[] HashFinal()
        {
            byte[] result = new byte[0];
            var memory = new MemoryStream();
            context.BellariaClient.RequestJsonBinStream(streamObj, memory, ref result, true);

            return result;
        }

        /// <summary>
        /// Sends the caller's stream directly on the same request object. Pass final false for
        /// intermediate blocks and true for the last one, whose reply is the digest. This path does
        /// not set the base class's HashValue.
        /// </summary>
        public byte[] ComputeHashBlockStream(Stream stream, bool final = true)
        {
            var hashValue = new byte[0];
            context.BellariaClient.RequestJsonBinStream(streamObj, stream, ref hashValue, final);

            return hashValue;
        }

        /// <summary>
        /// Identifier for SignRaw and VerifyRaw. URLs go through the lookup and may come back
        /// empty, names and OIDs pass unchanged, and the Certificate type throws.
        /// </summary>
        internal string GetBellariaAlgIdentifier()
        {
            switch (AlgorithmIdentifierType)
            {
                case BellariaHashAlgNameIdentifierType.Url:
                    return BellariaUtils.GetHashAlgorithmNameFromUrl((string)AlgorithmIdentifier);
                case BellariaHashAlgNameIdentifierType.Name:
                    return (string)AlgorithmIdentifier;
                case BellariaHashAlgNameIdentifierType.OID:
                    return (string)AlgorithmIdentifier;
                default:
                    throw new ArgumentException("Идентификатор хэширования алгоритма не указан явно.");
            }
        }

        internal void SetAlgs()
        {
            var hashAlgCertificate = default(BellariaX509Certificate);
            HashAlgOid = null;
            switch (AlgorithmIdentifierType)
            {
                case BellariaHashAlgNameIdentifierType.Url:
                    HashAlgOid = BellariaUtils.GetHashAlgorithmNameFromUrl((string)AlgorithmIdentifier);
                    break;
                case BellariaHashAlgNameIdentifierType.Name:
                    HashAlgOid = (string)AlgorithmIdentifier;
                    break;
                case BellariaHashAlgNameIdentifierType.Certificate:
                    hashAlgCertificate = (BellariaX509Certificate)AlgorithmIdentifier;
                    break;
                case BellariaHashAlgNameIdentifierType.OID:
                    HashAlgOid = (string)AlgorithmIdentifier;
                    break;
            }
            // CertId is never null after this call: it is empty unless a certificate was supplied.
            CertId = hashAlgCertificate != null ? hashAlgCertificate.CertID : string.Empty;
        }

        #endregion
    }
}
