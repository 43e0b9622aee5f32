using System;
using System.Collections.Generic;
using System.Linq;
using System.Dynamic;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using System.IO;
using System.Net.Sockets;

namespace PrineVia.Client
{
    public partial class BellariaClient
    {
        /// <summary>
        /// Get additional information about each key pair the signature that was transferred to the service  
        /// </summary>
        /// <param name="data">Stream to sign the data</param>
        /// <param name="signature">In bytes array the signature to the data</param>
        public SignInfo[] GetSignInfo(Stream data, byte[] signature = null)
        {
            // Signature info is requested in streaming mode, with the data itself sent as the
            // binary part of the request.
            dynamic requestObj = GetRequestObjStream(caMode.mode_streamsigninfo); 
            if (signature != null)
                requestObj.sendSignData = Convert.ToBase64String(signature);
            // An empty signature counts the same as a missing one, so the data stream is taken as
            // an attached signature that carries its own content.
            requestObj.isAttached = signature == null || signature.Length == 0;
            
            dynamic responseObj = RequestJsonBinStream(requestObj, data);
            dynamic simpleResult = responseObj["signInfo"];

            // The service's "signInfo" result becomes one SignInfo per entry, and each entry must
            // convert to a string-keyed dictionary.
            return ((object[])ResultArrayToObjectArray(simpleResult)).Select(p => SignInfo.ParseDictionary((Dictionary<string, object>)p)).ToArray();
        }

        /// <summary>
        /// Check the authenticity of the signed data. Also, returns served accompanying information about the sender.
        /// </summary>
        /// <param name="attachedSignature">In bytes array the signature to the data</param>
        public VerifyResult Verify(byte[] attachedSignature)
        {
            using (var verityStream = new MemoryStream(attachedSignature))
            {
                return Verify(verityStream, null);
            }
        }

        /// <summary>
        /// Checking the validity of signed data Stream; returns served accompanying information about the sender.
        /// </summary>
        /// <param name="attachedSignature">Steram of the sended data</param>
        public VerifyResult Verify(Stream attachedSignature)
        {
            return Verify(attachedSignature, null);
        }

        /// <summary>
        /// Verify that the data signature is valid. Also, returns served accompanying information about the sender.
        /// </summary>
        /// <param name="data">In bytes array the verify data</param>
        /// <param name="signature">In bytes array the signature to the data</param>
        public VerifyResult Verify(byte[] data, byte[] signature)
        {
            using (var verityStream = new MemoryStream(data))
            {
                return Verify(verityStream, signature);
            }
        }

        /// <summary>
        /// Checking the validity of the signature to sending data; Also, returns served accompanying information about the sender.
        /// </summary>
        /// <param name="data">Send data Stream</param>
        /// <param name="signature">In bytes array the signature to the data</param>
        public VerifyResult Verify(Stream data, byte[] signature)
        {
            dynamic requestObj = GetRequestObjStream(caMode.mode_streamverify);
            if (signature != null)
                requestObj.sendSignData = Convert.ToBase64String(signature);
            // With no detached signature, the stream is checked as an attached signature; an empty
            // array behaves like null.
            requestObj.isAttached = signature == null || signature.Length == 0;
            // Only the verification result is wanted here, so the service is told not to return
            // the signed content.
            requestObj.needExtraction = false;


            dynamic responseObj = RequestJsonBinStream(requestObj, data);
            return VerifyResult.ParseDictionary(responseObj["verifyResult"]);
        }

        /// <summary>
        /// Get the signed data that was transferred to the service
        /// </summary>
        /// <param name="attachedSignature">In bytes array the attached signature of the data</param>
        public byte[] GetSignedData(byte[] attachedSignature)
        {
            using (var verityStream = new MemoryStream(attachedSignature))
            {
                return GetSignedData(verityStream);
            }
        }

        /// <summary>
        /// Get the signed data from the service stream 
        /// </summary>
        /// <param name="attachedSignature">Attached signature Stream of the data</param>
        public byte[] GetSignedData(Stream attachedSignature)
        {
            return StreamToByteArray(GetSignedDataStream(attachedSignature));
        }

        /// <summary>
        /// Get the signed data from the service stream 
        /// </summary>
        /// <param name="attachedSignature">Attached signature Stream of the data</param>
        public Stream GetSignedDataStream(Stream attachedSignature)
        {
            // Extraction uses the same verify mode as Verify, but asks for the content to come
            // back.
            dynamic requestObj = GetRequestObjStream(caMode.mode_streamverify);
            requestObj.isAttached = true;
            // With extraction on, the content comes back through the out stream instead of the
            // JSON result.
            requestObj.needExtraction = true;
            Stream extractedData = null;            
            RequestJsonBinStream(requestObj, attachedSignature, out extractedData);
            // The stream comes from the request helper, and the caller reads and disposes it.
            return extractedData;
        }

        /// <summary>
        /// Calculate the hash
        /// </summary>
        /// <param name="data">Stream of data</param>
        public byte[] Hash(Stream data, string certId, string hashAlg = null)
        {
            dynamic requestObj = GetRequestObjStream(caMode.mode_streamhash);
            // The certificate ID is sent only when no hash algorithm is given, so an explicit
            // algorithm takes priority and the certificate is ignored.
            if (!string.IsNullOrEmpty(certId) && string.IsNullOrEmpty(hashAlg))
                requestObj.senderCertId = certId;
            if (!string.IsNullOrEmpty(hashAlg))
                requestObj.hashAlg = hashAlg;
            // This one-byte buffer is only a starting value, and the helper fills the ref array
            // with the hash bytes.
            byte[] hashData = new byte[1];
            RequestJsonBinStream(requestObj, data, ref hashData);
            return hashData;
        }

        /// <summary>
        /// Calculate the hash
        /// </summary>
        /// <param name="data">Array of bytes data</param>
        public byte[] Hash(byte[] data, string certId, string hashAlg = null)
        {
            // The memory stream wraps the caller's array without copying it, and it is disposed
            // once the hash returns.
            using (var dataStream = new MemoryStream(data))
            {
                return Hash(dataStream, certId, hashAlg);
            }
        }

        /// <summary>
        /// Get the signed, encrypted data
        /// </summary>
        /// <param name="data">Stream of the data to encrypt</param>
        /// <param name="senderCertId">ID status of an encryption certificate</param>
        /// <param name="recipientsCertIds">IDs of the recipients' certificates</param>
        public byte[] Encrypt(Stream data, string senderCertId, string[] recipientsCertIds)
        {
            return StreamToByteArray(EncryptStream(data, senderCertId, recipientsCertIds));
        }


        /// <summary>
        /// Get the signed, encrypted data
        /// </summary>
        /// <param name="dataFilename">File to encrypt</param>
        /// <param name="senderCertId">ID status of an encryption certificate</param>
        /// <param name="recipientsCertIds">IDs of the recipients' certificates</param>
        public byte[] Encrypt(string dataFilename, string senderCertId, string[] recipientsCertIds)
        {
            // FileMode.Open throws if the file does not exist, and the file stays open until the
            // encrypted bytes have been read in full.
            using (var fileStream = new FileStream(dataFilename, FileMode.Open, FileAccess.Read))
            {
                return StreamToByteArray(EncryptStream(fileStream, senderCertId, recipientsCertIds));
            }
        }

        /// <summary>
        /// Get the signed, encrypted data
        /// </summary>
        /// <param name="dataFilename">File to encrypt</param>
        /// <param name="senderCertId">ID status of an encryption certificate</param>
        /// <param name="recipientsCertIds">IDs of the recipients' certificates</param>
        public Stream EncryptStream(string dataFilename, string senderCertId, string[] recipientsCertIds)
        {
            // The whole file has been sent when EncryptStream returns, so it is closed here.
            using (var fileStream = new FileStream(dataFilename, FileMode.Open, FileAccess.Read))
                return EncryptStream(fileStream, senderCertId, recipientsCertIds);
        }
   }
}
