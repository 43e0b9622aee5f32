namespace PrineVia
{
    /// <summary>
    /// Расширение подписи CMS: графическая подпись (OID 1.2.840.113549.1.7.1).
    /// </summary>
    public class BellariaCMSGraphSignExtension : BellariaCMSSignatureExtension
    {
    }
}
