using System;
using System.Collections.Generic;
using System.Net.Security;
using System.Web.Script.Serialization;


namespace PrineVia.Client
{
    /// <summary>
    /// Представление результата верификации подписи
    /// </summary>
    public class VerifyResult
    {
        /// <summary>
        /// Нет ошибок
        /// </summary>
        public const int NO_ERROR = 0;
        
        /// <summary>
        /// Неверифицируемые данные
        /// </summary>
        public const int NOVERIFY = 16199;


        /// <summary>
        /// Результат верификации подписи.
        /// </summary>
        public long SignatureVerifyResult;
        /// <summary>
        /// Описание результата верификации подписи.
        /// </summary>
        public string SignatureVerifyResultString;

        /// <summary>
        /// Результат верификации сертификата.
        /// </summary>
        public long CertificateVerifyResult;
        /// <summary>
        /// Описание результата верификации сертификата.
        /// </summary>
        public string CertificateVerifyResultString;


        /// <summary>
        /// True - результат проверки подписи является верным.
        /// </summary>
        public bool IsSignValid
        {
            get
            {
                // Any nonzero code, including NOVERIFY, counts as invalid.
                return SignatureVerifyResult == NO_ERROR;
            }
        }


        /// <summary>
        /// True - результат проверки сертификата является верным.
        /// </summary>
        public bool IsCertValid
        {
            get
            {
                return CertificateVerifyResult == NO_ERROR;
            }
        }


        /// <summary>
        /// Описание результата в целом.
        /// </summary>
        public override string ToString()
        {
            // SignatureVerifyResultString is used as is, while CertificateVerifyResultString is
            // lowered so the two read as one sentence; a null certificate string throws here.
            return string.Format("{0}, {1}", SignatureVerifyResultString, CertificateVerifyResultString.ToLower());
        }


        /// <summary>
        /// Описание результата в целом.
        /// </summary>
        public string ToTechnicalResultString()
        {
            var descr = string.Empty;

            // NOVERIFY means the signature was never checked, so the summary starts with "ERROR"
            // instead of "DONE" and ignores the certificate result.
            if (SignatureVerifyResult != NOVERIFY)
            {
                descr += "DONE ";

                // Certificate details are added only when the signature itself is valid; a bad
                // signature gives plain "Invalid", e.g. "DONE Invalid".
                if (SignatureVerifyResult == NO_ERROR)
                    if (IsCertValid)
                        descr += "Valid";
                    else
                        descr += "Invalid " + CertificateVerifyResultString;
                else
                    descr += "Invalid";
            }
            else
                descr = "ERROR Подпись не проверена";

            return descr;
        }


        /// <summary>
        /// Считывание словаря с описанием результатов проверки.
        /// </summary>
        internal static VerifyResult ParseDictionary(Dictionary<string, object> resDict)
        {
            // Each of the four keys must be present, or the indexer throws KeyNotFoundException.
            // Convert.ToInt64 accepts the int, long or decimal values a JSON deserializer may
            // produce.
            return new VerifyResult
            {
                SignatureVerifyResult = Convert.ToInt64(resDict["SignatureVerifyResult"]),
                SignatureVerifyResultString = (string)resDict["SignatureVerifyResultString"],
                CertificateVerifyResult = Convert.ToInt64(resDict["CertificateVerifyResult"]),
                CertificateVerifyResultString = (string)resDict["CertificateVerifyResultString"],
            };
        }

    }


    /// <summary>
    /// Клиент к серверу криптографических операций.
    /// </summary>
    public class BellariaHttpClient : BellariaClient
    {
        public BellariaHttpClient(string url, string extInitParams) : base(url, extInitParams) {  }

        public BellariaHttpClient(string url) : base(url) { }

        /// <summary>
        /// With no address given, the client targets the local HTTP endpoint on port 8080.
        /// </summary>
        public BellariaHttpClient() : base(DefaultUrl) { }

        public const string DefaultUrl = "http://localhost:8080";
    }

    public class BellariaPipeClient : BellariaClient
    {
        public BellariaPipeClient(string url, string extInitParams) : base(url, extInitParams) { }
        public BellariaPipeClient(string url) : base(url) { }
        /// <summary>
        /// With no address given, the client uses the local named pipe address below.
        /// </summary>
        public BellariaPipeClient() : base(DefaultPipeAddress) { }

        /// <summary>
        /// The pipe address is written in URL form with a pipe scheme, so it goes through the same
        /// url parameter as the HTTP client.
        /// </summary>
        public const string DefaultPipeAddress = "pipe://localhost/bellaria";

    }


}
