using System;
using System.IO;
using PrineVia;
using System.Web.Script.Serialization;


namespace PrineVia.Client
{
    /// <summary>
    /// Класс клиента сервиса электронного взаимодействия
    /// </summary>
    public partial class BellariaClient
    {
        /// <summary>
        /// Шифрует поток данных
        /// </summary>
        /// <param name="data">Данные в виде потока (Stream) для шифрования</param>
        /// /// <param name="senderCertId">Идентификатор сертификата отправителя</param>
        /// <param name="recipientsCertIds">Массив идентификаторов сертификатов получателей</param>
        /// <returns>Зашифрованный поток (Stream)</returns>
        public Stream EncryptStream(Stream data, string senderCertId, string[] recipientsCertIds)
        {
            // Builds a streaming request; sender and recipient certificate ids travel in the JSON
            // header, and the payload is sent as a separate binary stream.
            dynamic requestObj = GetRequestObjStream(caMode.mode_streamencode);
            requestObj.senderCertId = senderCertId;
            // The service takes all recipients as one string with the ids separated by ";", e.g.
            // {"a1","b2"} becomes "a1;b2". An id that itself contains ";" would be split apart by
            // the service.
            requestObj.recipientCertId = String.Join(";", recipientsCertIds);

            Stream resultData = null;            
            // The encrypted result comes back only through the out parameter, so it stays null
            // until this call assigns it.
            RequestJsonBinStream(requestObj, data, out resultData);

            return resultData;
        }
        /// <summary>
        /// Шифрует массив байт
        /// </summary>
        /// <param name="data">Шифруемый массив байт</param>
        /// /// <param name="senderCertId">Идентификатор сертификата отправителя</param>
        /// <param name="recipientsCertIds">Массив идентификаторов сертификатов получателей</param>
        /// <returns>Зашифрованный массив байт</returns>
        public byte[] Encrypt(byte[] data, string senderCertId, string[] recipientsCertIds)
        {
            // The memory stream is disposed when this method returns, so the overload called here
            // must finish reading it before it returns.
            using (MemoryStream memStream = new MemoryStream(data))
            {
                return Encrypt(memStream, senderCertId, recipientsCertIds);
            }
        }
        /// <summary>
        /// Расшифровывает поток данных
        /// </summary>
        /// <param name="data">Шифрованные данные в виде потока (Stream) для расшифровки</param>
        /// <param name="recipientCertId">Идентификатор сертификата получателя</param>
        /// <returns>Массив расшифрованных байт</returns>
        public byte[] Decrypt(Stream data, string recipientCertId)
        {            
            // The whole decrypted stream is copied into memory, so memory use grows with the size
            // of the plaintext.
            return StreamToByteArray(DecryptStream(data, recipientCertId));
        }
        /// <summary>
        /// Расшифровывает файл на диске
        /// </summary>
        /// <param name="fileName">Имя файла на диске</param>
        /// <param name="recipientCertId">Идентификатор сертификата расшифрования</param>
        /// <returns>Массив расшифрованных байт</returns>
        public byte[] Decrypt(string fileName, string recipientCertId)
        {
            // FileMode.Open throws if the file does not exist. The file is read to the end and
            // closed before the byte array is returned.
            using (FileStream srcFileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                return Decrypt(srcFileStream, recipientCertId);
        }
        /// <summary>
        /// Расшифровывает и перезаписывает файл на диске
        /// </summary>
        /// <param name="fileName">Имя файла на диске</param>
        /// <param name="recipientCertId">Идентификатор сертификата расшифрования</param>
        public void DecryptFileSelf(string fileName, string recipientCertId)
        {
            // Decryption must finish, and the file must be closed by Decrypt, before it is
            // overwritten below. If decryption throws, the file is left unchanged.
            byte[] decData = Decrypt(fileName, recipientCertId);
            // The ciphertext is replaced in place. If the write fails partway, the file may be
            // left neither encrypted nor decrypted.
            File.WriteAllBytes(fileName, decData);
        }
        /// <summary>
        /// Расшифровывает поток данных
        /// </summary>
        /// <param name="data">Шифрованные данные в виде потока (Stream) для расшифровки</param>
        /// <param name="recipientCertId">Идентификатор сертификата получателя</param>
        /// <returns>Расшифрованный поток (Stream)</returns>
        public Stream DecryptStream (Stream data, string recipientCertId)
        {
            //create request object
            dynamic requestObj = GetRequestObjStream(caMode.mode_streamdecode);
            // Only the recipient certificate is sent for decryption. The service uses it to pick
            // the key that opens the data.
            requestObj.recipientCertId = recipientCertId;

            //perform decryption
            Stream resultData = null;
            RequestJsonBinStream(requestObj, data, out resultData);

            return resultData;
        }

        /// <summary>
        /// Расшифровывает массив байт
        /// </summary>
        /// <param name="data">Шифрованный массив байт</param>
        /// <param name="recipientCertId">Идентификатор сертификата получателя</param>
        /// <returns>Расшифрованный массив байт</returns>
        public byte[] Decrypt (byte[] data, string recipientCertId)
        {
            using (var memStream = new MemoryStream(data))
            {
                return Decrypt (memStream, recipientCertId);
            }
        }

        /// <summary>
        /// Подписывает данные
        /// </summary>
        /// <param name="data">Подписываемые данные</param>
        /// <param name="certId">Идентификатор сертификата подписи</param>
        /// <param name="hashAlg">Идентификатор алгоритма хэш функции (ГОСТ Р 34.11-94 - значение null или "GOST R 34.11-94", ГОСТ Р 34.11-2012 512/256 - "GOST R 34.11-2012 512/256", ГОСТ Р 34.11-2012 512/512 - "GOST R 34.11-2012 512/512")</param>
        /// <returns>Подпись данных</returns>
        public byte[] SignRaw(byte[] data, string certId, string hashAlg = null)
        {
            //create request object
            dynamic requestObj = GetRequestObj(caMode.mode_SignRaw, false);
            // Asks for a detached signature: the result holds only the signature, not the signed
            // data.
            requestObj.isAttached = false;
            requestObj.senderCertId = certId;
            // When no algorithm is given, hashAlg is left out of the request, and GOST R 34.11-94
            // is used as the documented default.
            if (!string.IsNullOrEmpty(hashAlg))
            {
                requestObj.hashAlg = hashAlg;
            }

            //perform signing
            byte[] signature = null;
            RequestJsonBin(requestObj, data, out signature);
            return signature;
        }
        /// <summary>
        /// Подписывает данные
        /// </summary>
        /// <param name="hash">Подписываемый хэш</param>
        /// <param name="certId">Идентификатор сертификата подписи</param>
        /// <returns>Подпись данных</returns>
        public byte[] SignHashRaw(byte[] hash, string certId)
        {
            //create request object
            dynamic requestObj = GetRequestObj(caMode.mode_SignHashRaw, false);
            // No hashAlg is sent here. The hash passed in must already be computed with the
            // algorithm this certificate expects.
            requestObj.isAttached = false;
            requestObj.senderCertId = certId;

            //perform signing
            byte[] signature = null;
            RequestJsonBin(requestObj, hash, out signature);
            return signature;
        }

        /// <summary>
        /// Верифицирует данные
        /// </summary>
        /// <param name="data">Проверяемые данные</param>
        /// <param name="signature">Проверяемая ЭП</param>
        /// <param name="certId">Идентификатор сертификата подписи</param>
        /// <param name="hashAlg">Идентификатор алгоритма хэш функции (ГОСТ Р 34.11-94 - значение null или "GOST R 34.11-94", ГОСТ Р 34.11-2012 512/256 - "GOST R 34.11-2012 512/256", ГОСТ Р 34.11-2012 512/512 - "GOST R 34.11-2012 512/512")</param>
        /// <returns>Структура с результатом верификации</returns>
        public VerifyResult VerifyRaw(byte[] data, byte[] signature, string certId, string hashAlg = null)
        {
            dynamic requestObj = GetRequestObj(caMode.mode_VerifyRaw, false);
            requestObj.senderCertId = certId;
            // The signature travels Base64-encoded in the JSON header, while the signed data goes
            // in the binary body. A null signature throws in Convert.ToBase64String.
            requestObj.sendSignData = Convert.ToBase64String(signature);
            requestObj.isAttached = false;
            if (!string.IsNullOrEmpty(hashAlg))
            {
                requestObj.hashAlg = hashAlg;
            }

            dynamic verRes = RequestJsonBin(requestObj, data);
            // The response is read as a dictionary keyed by "verifyResult". A response without
            // that key fails here instead of returning a result.
            return VerifyResult.ParseDictionary(verRes["verifyResult"]);
        }

        /// <summary>
        /// Возвращает список идентификаторов сертификатов получателей для зашифрованного файла
        /// </summary>
        /// <param name="fileName">Имя зашифрованного файла</param>
        /// <returns></returns>
        public string [] GetRecipientsList(string fileName)
        {
            // The whole encrypted file is loaded into memory just to read its recipient list.
            byte[] data = File.ReadAllBytes(fileName);
            return GetRecipientsList(data);
        }        
    }    
}
