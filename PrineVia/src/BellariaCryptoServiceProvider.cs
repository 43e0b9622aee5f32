/*
 * Signs, hashes and verifies data through the service client of the context field. Stream
 * overloads read the whole stream into a byte array, and certificate-id or Base64 overloads build
 * a BellariaX509Certificate, so each operation ends in one byte-array method. Signing and hashing
 * raise their events only after the service returns a result. Verification does not throw from the
 * service call itself and reports failure through errorMsg instead.
 */
using System;
using System.Security.Cryptography;
using PrineVia.PKI;
using System.IO;

namespace PrineVia
{
    /// <summary>
    /// Signs, hashes and verifies through context.BellariaClient, the service client of the
    /// inherited context.
    /// </summary>
    public class BellariaCryptoServiceProvider : BellariaContextObject, IBellariaCryptoProvider
    {
        /// <summary>
        /// Handler for OnDataHashed; it receives the digest returned by HashData, for both the byte
        /// and stream overloads.
        /// </summary>
        public delegate void OnDataHashedEventHandler(byte[] hashValue);

        /// <summary>
        /// Calls when signing data hashing is complete.
        /// </summary>
        public event OnDataHashedEventHandler OnDataHashed;

        /// <summary>
        /// Handler for OnDataSigned; the signature comes first, then the original unsigned data.
        /// </summary>
        public delegate void OnDataSignedEventHandler(byte[] signedData, byte[] data);

        /// <summary>
        /// Calls when signing is complete.
        /// </summary>
        public event OnDataSignedEventHandler OnDataSigned;

        /// <summary>
        /// Passing null keeps the context already held by the base class; only a non-null argument
        /// replaces it.
        /// </summary>
        public BellariaCryptoServiceProvider(BellariaCryptoServiceContext cryptoContext = null)
        {
            if (cryptoContext != null)
            {
                context = cryptoContext;
            }
        }
        
        /// <summary>
        /// Подпись данных(attribute detached) указанным сертификатом с помощью указанного алгоритма хэширования
        /// </summary>
        /// <param name="data">Данные</param>
        /// <param name="certificate">Сертификат для подписи</param>
        /// <param name="hashAlgorithm">Алгоритм хэширования</param>
        /// <returns>ПОдписанные данные</returns>
        public byte[] SignData(byte[] data, BellariaX509Certificate certificate, BellariaHashAlgorithm hashAlgorithm = null)
        {
            // The certificate is dereferenced here first, so a null certificate throws
            // NullReferenceException before any service call.
            certificate.SelectStore();

            // With no hash algorithm, null goes to the service as the identifier. Otherwise
            // GetBellariaAlgIdentifier supplies it, and that throws ArgumentException for a
            // certificate-type algorithm.
            var signResult = context.BellariaClient.SignRaw(data, certificate.CertID, hashAlgorithm != null ? hashAlgorithm.GetBellariaAlgIdentifier() : null);
            // Reached only when SignRaw returned; a failed call throws past this point and the
            // event is not raised.
            if (OnDataSigned != null)
            {
                OnDataSigned(signResult, data);
            }
            return signResult;
        }
        
        public byte[] SignData(byte[] data, string certId, BellariaHashAlgorithm hashAlgorithm = null)
        {
            // Wraps the identifier in a new certificate object, so the same path runs, including
            // SelectStore.
            return SignData(data, new BellariaX509Certificate(certId), hashAlgorithm);
        }

        public byte[] SignData(Stream inputStreamData, BellariaX509Certificate certificate, BellariaHashAlgorithm hashAlgorithm = null)
        {
            // The stream is read completely into memory; signing is not done block by block.
            var data = Xml.Utils.ReadAllBytes(inputStreamData);
            return SignData(data, certificate, hashAlgorithm);
        }

        public byte[] SignData(Stream inputStreamData, string certId, BellariaHashAlgorithm hashAlgorithm = null)
        {
            return SignData(inputStreamData, new BellariaX509Certificate(certId), hashAlgorithm);
        }

        public byte[] HashData(byte[] data, BellariaHashAlgNameIdentifierType algorithmIdentifierType, object algorithmIdentifier)
        {
            // No context is passed here, so hashing goes through
            // BellariaCryptoServiceContext.DefaultInstance, not this provider's context.
            BellariaHashAlgorithm alg = new BellariaHashAlgorithm(algorithmIdentifierType, algorithmIdentifier);
            // ComputeHash drives HashCore and HashFinal, and each of them sends a request through
            // the algorithm's own context.
            var hashData = alg.ComputeHash(data);

            if (OnDataHashed != null)
            {
                OnDataHashed(hashData);
            }
            return hashData;
        }

        public byte[] SignHash(byte[] computedHash, BellariaX509Certificate certificate)
        {
            // Passes the precomputed hash straight to the service; no event is raised here.
            return context.BellariaClient.SignHashRaw(computedHash, certificate.CertID);
        }

        public byte[] HashData(Stream inputStreamData, BellariaHashAlgNameIdentifierType algorithmIdentifierType, object algorithmIdentifier)
        {
            var data = Xml.Utils.ReadAllBytes(inputStreamData);
            return HashData(data, algorithmIdentifierType, algorithmIdentifier);
        }

        public bool VerifyData(byte[] data, byte[] signature, string certBase64RawDataString, out string errorMsg, BellariaHashAlgorithm hashAlgorithm = null)
        {
            // The signature is Base64-encoded so the string overloads can decode it again; the
            // chain ends in the byte-array overload that takes a certificate object.
            return VerifyData(data, Convert.ToBase64String(signature), certBase64RawDataString, out errorMsg, hashAlgorithm);
        }

        public bool VerifyData(byte[] data, string signatureBase64ValueString, string certBase64RawDataString, out string errorMsg, BellariaHashAlgorithm hashAlgorithm = null)
        {
            // Base64 decoding of the certificate and signature happens outside the try block
            // below, so malformed text throws FormatException instead of returning false.
            return VerifyData(data, signatureBase64ValueString, new BellariaX509Certificate(Convert.FromBase64String(certBase64RawDataString), null), out errorMsg, hashAlgorithm);
        }

        public bool VerifyData(byte[] data, byte[] signature, BellariaX509Certificate certificate, out string errorMsg, BellariaHashAlgorithm hashAlgorithm = null)
        {
            // Any exception, including one from a null certificate, becomes a false result with
            // its message in errorMsg.
            try
            {
                var verifyResult = context.BellariaClient.VerifyRaw(data, signature, certificate.CertID, hashAlgorithm != null ? hashAlgorithm.GetBellariaAlgIdentifier() : null);
                // errorMsg is set before the validity check, so a valid signature leaves it empty.
                errorMsg = String.Empty;

                if (verifyResult.IsSignValid)
                {
                    return true;
                }

                // An invalid signature reports the verification result's own text as the message.
                errorMsg = verifyResult.ToString();
                return false;
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
                return false;
            }
        }

        public bool VerifyData(byte[] data, string signatureBase64ValueString, BellariaX509Certificate certificate, out string errorMsg, BellariaHashAlgorithm hashAlgorithm = null)
        {
            return VerifyData(data, Convert.FromBase64String(signatureBase64ValueString), certificate, out errorMsg, hashAlgorithm);
        }


        public bool VerifyData(Stream inputStreamData, byte[] signatureValue, BellariaX509Certificate cert, out string errorMsg, BellariaHashAlgorithm hashAlgorithm = null)
        {
            var data = Xml.Utils.ReadAllBytes(inputStreamData);
            return VerifyData(data, signatureValue, cert, out errorMsg, hashAlgorithm);
        }

        public bool VerifyData(Stream inputStreamData, byte[] signatureValue, string certRawData, out string errorMsg, BellariaHashAlgorithm hashAlgorithm = null)
        {
            var data = Xml.Utils.ReadAllBytes(inputStreamData);
            return VerifyData(data, signatureValue, certRawData, out errorMsg, hashAlgorithm);
        }
    }
}
