namespace PrineVia
{
    /// <summary>
    /// Расширение подписи CMS: метка доверенного времени (OID 1.2.840.113549.1.9.16.2.14).
    /// </summary>
    public class BellariaCMSTimeStampExtension : BellariaCMSSignatureExtension
    {
    }
}
