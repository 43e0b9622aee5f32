using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Web.Script.Serialization;

using Microsoft.CSharp.RuntimeBinder;

namespace PrineVia.Client
{
    public partial class BellariaClient
    {
        /// <summary>
        /// Подписать хэш, строит CMS/ЭЦП type = "detached" с типом контента, 
        /// отличным от data;
        /// сертификат отправителя используется для формирования CMS/ЭЦП и требует 
        /// наличия закрытого ключа, есть возможность выбора включения цепочки 
        /// сертификации (предпочтительно полная).
        /// Тип возвращаемого значения - бинарный объект
        /// </summary>
        /// <param name="hash">хэш подписываемых данных</param>
        /// <param name="cert">идентификатор сертификата</param>
        /// <param name="certInclude">способ включения сертификата в ЭП</param>
        /// <param name="isAttached">если разопакованная в конечном итоге коробочка должна 
        /// содержать файл в соответствии с протоколом CMS без приаттаченного файла</param>
        /// <param name="comment">строковый комментарий к операции</param>
        /// <param name="uri">идентификатор контента по которому можно постучаться в результате распаковки коробочки</param>
        public byte[] SignHash(
        byte[] hash,
        string cert,
        CertInclude certInclude,
        bool isAttached,
        string comment = null,
        string uri = null
        )
        {
            byte[] ret = null;
            dynamic request = GetRequestObj(caMode.mode_signhash, false);
            // certInclude sets how much of the certificate chain goes into the envelope. The
            // shorthand Sign overloads always use FullChain.
            request.certInclude = certInclude;
            request.isAttached = isAttached;
            request.senderCertId = cert;
            // An empty comment or uri is treated like null, and the field is left out of the
            // request entirely.
            if (!string.IsNullOrEmpty(comment))
                request.comment = comment;
            if (!string.IsNullOrEmpty(uri))
                request.uri = uri;
            // The hash is sent as the binary body, and the resulting envelope is returned through
            // ret.
            RequestJsonBin(request, hash, out ret);
            return ret;
        }
        /// <summary>
        /// Подписать данные сертификатом, 
        /// сертификат отправителя используется для формирования CMS/ЭЦП и требует 
        /// наличия закрытого ключа, есть возможность выбора включения цепочки 
        /// сертификации (предпочтительно полная).
        /// Тип возвращаемого значения - бинарный объект
        /// </summary>
        /// <param name="data">подписываемые данные</param>
        /// <param name="cert">идентификатор сертификата</param>
        /// <param name="certInclude">способ включения сертификата в ЭП</param>
        /// <param name="isAttached">если разопакованная в конечном итоге коробочка должна 
        /// содержать файл в соответствии с протоколом CMS без приаттаченного файла</param>
        /// <param name="comment">строковый комментарий к операции</param>
        /// <param name="uri">идентификатор контента по которому можно постучаться в результате распаковки коробочки</param>
        public byte[] Sign2(
            Stream data,
            byte[] signature,
            string cert,
            CertInclude certInclude,
            bool isAttached,
            bool addSigner = false,
            string comment = null,
            string uri = null
        )
        {
            // The response stream is read into an array here. For large results, Sign2Stream
            // avoids holding the whole result in memory.
            return StreamToByteArray(
                Sign2Stream(
                        data,
                        signature,
                        cert,
                        certInclude,
                        isAttached,
                        addSigner,
                        comment,
                        uri
                    )
                );
        }
        public byte[] Sign2(
            string dataFilename,
            string signatureFilename,
            string cert,
            CertInclude certInclude,
            bool isAttached,
            bool addSigner = false,
            string comment = null,
            string uri = null
        )
        {
            // The data file is mandatory. It is checked before anything is opened or sent.
            if (!File.Exists(dataFilename))
                throw new FileNotFoundException("Файл данных не найден.", dataFilename);
            // The signature file is optional. It is checked for existence only when a name is
            // given.
            if (!String.IsNullOrEmpty(signatureFilename) && !File.Exists(signatureFilename))
                throw new FileNotFoundException("Файл подписи не найден.", signatureFilename);
            // The file is closed when this block exits. It happens after StreamToByteArray has
            // read the whole response, so the result does not depend on the open file.
            using (Stream data = new FileStream(dataFilename, FileMode.Open, FileAccess.Read))
            {
                // A null or empty signature file name means no signature is sent. This matters
                // only when the request is detached.
                byte[] signature = String.IsNullOrEmpty(signatureFilename)?null:File.ReadAllBytes(signatureFilename);
                return StreamToByteArray(
                        Sign2Stream(
                                data,
                                signature,
                                cert,
                                certInclude,
                                isAttached,
                                addSigner,
                                comment,
                                uri
                            )
                        );
            }
        }
        /// <summary>
        /// The caller owns the returned stream. The data stream is not closed here.
        /// </summary>
        public Stream Sign2Stream(
            Stream data,
            byte[] signature,
            string cert,
            CertInclude certInclude,
            bool isAttached,
            bool addSigner = false,
            string comment = null,
            string uri = null
        )
        {
            Stream ret = null;
            dynamic request = GetRequestObjStream(caMode.mode_streamsign);
            request.certInclude = certInclude;
            request.isAttached = isAttached;
            // For an attached envelope the data travels inside it, so there is no separate
            // signature to attach.
            if (!isAttached)
            {
                // The signature bytes are sent only for a detached request. With isAttached true
                // any signature passed in is ignored. An empty array counts as no signature, so
                // the service gets no sendSignData field.
                if (signature != null && signature.Length > 0)
                    request.sendSignData = Convert.ToBase64String(signature);
            }
            request.senderCertId = cert;
            // As in SignHash, empty strings are not sent as fields.
            if (!string.IsNullOrEmpty(comment))
                request.comment = comment;
            if (!string.IsNullOrEmpty(uri))
                request.uri = uri;
            RequestJsonBinStream(request, data, out ret);
            return ret;
        }
        public byte[] CoSign(
            Stream signature,
            string cert,
            CertInclude certInclude,
            uint signerIndex,
            bool isAttached,
            string comment = null,
            string uri = null
        )
        {
            // This wraps CoSignStream and buffers the whole response into an array.
            return StreamToByteArray(
                CoSignStream(
                            signature,
                            cert,
                            certInclude,
                            signerIndex,
                            isAttached,
                            comment,
                            uri
                            )
                        );
        }
        public Stream CoSignStream(
            Stream signature,
            string cert,
            CertInclude certInclude,
            uint signerIndex,
            bool isAttached,
            string comment = null,
            string uri = null
        )
        {
            Stream ret = null;
            // Co-signing sends the existing envelope as the stream body, not the original data.
            dynamic request = GetRequestObjStream(caMode.mode_streamcosign);
            request.certInclude = certInclude;
            request.isAttached = isAttached;
            request.senderCertId = cert;
            // Empty comment and uri values are omitted, same as in the signing methods.
            if (!string.IsNullOrEmpty(comment))
                request.comment = comment;
            if (!string.IsNullOrEmpty(uri))
                request.uri = uri;
            // signerIndex is unsigned, so a negative index cannot be sent. Its range is checked
            // only by the service.
            request.signerIndex = signerIndex;
            RequestJsonBinStream(request, signature, out ret);
            return ret;
        }
        public byte[] CoSign(
            byte[] signature,
            string cert,
            CertInclude certInclude,
            uint signerIndex,
            bool isAttached,
            string comment = null,
            string uri = null
        )
        {
            // The memory stream is disposed after CoSign returns. That CoSign overload copies the
            // response into a byte array first, so nothing reads the stream after disposal.
            using (MemoryStream s = new MemoryStream(signature))
            {
                return CoSign(s, cert, certInclude, signerIndex, isAttached, comment, uri);
            }
        }
        /// <summary>
        /// Данный метод подписывает данные с "умолчательными" параметрами:
        /// sertInclude - FullChain, isAttached - false, addSigner - false.
        /// В параметре certIdприходит строка с идентификатором сертификата. 
        /// Он имеет формат уникального строкового идентификатора сертификата 
        /// (не перепутайте с serial number, они не равны). 
        /// Параметр data является byte[] массивом данных для подписания.
        /// </summary>
        public byte[] Sign(
            byte[] data,
            string certId
        )
        {
            // Defaults are FullChain, detached, no added signer, and no comment or uri.
            return Sign2(
                data,
                null,
                certId,
                CertInclude.FullChain,
                false
            );
        }
        /// <summary>
        /// Данный метод работает аналогично вышеприведенному, но параметром 
        /// data передается поток. 
        /// пример: data = new System.IO.FileStream(...).
        /// </summary>
        public byte[] Sign(
            Stream data,
            string certId
        )
        {
            // Same defaults as the byte-array overload, with the data read from the given stream.
            return Sign2(
                data,
                null,
                certId,
                CertInclude.FullChain,
                false
            );
        }
        /// <summary>
        /// Данный метод работает аналогично вышеприведенному, но параметром 
        /// data передается строка, идентифицирующая файл, который нужно подписать.
        /// </summary>
        public byte[] Sign(
            string dataFilename,
            string certId
        )
        {
            // Same defaults. The file must exist, or Sign2 throws FileNotFoundException.
            return Sign2(
                dataFilename,
                null,
                certId,
                CertInclude.FullChain,
                false
            );
        }

        /// <summary>
        /// Выдает результат разбора конверта об иерархии и отдельных подписях, 
        /// если конверт был сгенерирован из файла с указанной подписью по алгоритму Pkcs7 
        /// или похожим на него. Если файла с данными нет и известно, что данные
        /// данные приаттачены в подпись, то достаточно передать только файл с подписью,
        /// в противном случае необходимо указать оба файла. Это может быть важно для проверки AM конвертов
        /// </summary>
        public SignInfo[] GetSignInfo(string dataFilename, string signatureFilename)
        {
            // Both names are optional. An empty name means that part is absent, not that it is
            // missing on disk.
            if (!String.IsNullOrEmpty(dataFilename) && !File.Exists(dataFilename))
                throw new FileNotFoundException(dataFilename);
            if (!String.IsNullOrEmpty(signatureFilename) && !File.Exists(signatureFilename))
                throw new FileNotFoundException(signatureFilename);
            Stream data = null;
            // With no data file, a stream holding one zero byte is passed instead of null. The
            // stream overload therefore always receives a non-null stream. The signature is then
            // expected to carry its data.
            if (String.IsNullOrEmpty(dataFilename))
                data = new MemoryStream(new byte[]{ 0 });
            else
                data = new FileStream(dataFilename, FileMode.Open, FileAccess.Read);
            using (data)
            {
                byte[] signature = String.IsNullOrEmpty(signatureFilename)?null:File.ReadAllBytes(signatureFilename);
                return (GetSignInfo(data, signature));
            }
        }
        /// <summary>
        /// Выдает результат разбора конверта об иерархии и отдельных подписях, 
        /// если конверт был сгенерирован из файла с указанной подписью по алгоритму Pkcs7 
        /// или похожим на него. Если файла с данными не передается, то считается, что данные
        /// данные приаттачены в подпись, 
        /// </summary>
        public SignInfo[] GetSignInfo(byte[] signature)
        {
            // The envelope bytes go in the data-stream slot with a null signature. This is how the
            // attached-only case reaches the shared stream overload.
            using (MemoryStream s = new MemoryStream(signature))
                return GetSignInfo(s, null);
        }
        /// <summary>
        /// Выдает результат разбора конверта об иерархии и отдельных подписях, 
        /// если конверт был сгенерирован из файла с указанной подписью по алгоритму Pkcs7 
        /// или похожим на него. Должны передаваться оба файла, несмотря на то, что 
        /// для отсоединенной подписи это, возможно, сократит время проверки. 
        /// Это может быть неочевидно для проверки AM конвертов
        /// </summary>
        public SignInfo[] GetSignInfo(byte[] data, byte[] signature)
        {
            // Passing null for signature makes this the same call as the signature-only overload,
            // with data in the stream slot.
            using (MemoryStream s = new MemoryStream(data))
                return GetSignInfo(s, signature);
        }
    }
}
