/*
 * Exception for a missing certificate, carrying its identifier in NeedCertId and in the message.
 */
using System;

namespace PrineVia.Client
{
    public class NeedCertException : Exception
    {
        public string NeedCertId { get; private set; }

        public NeedCertException(string certId)
            : base(string.Format("Отсутствует сертификат с идентификатором {0}.",certId))
        {
            this.NeedCertId = certId;
        }
    }
}
