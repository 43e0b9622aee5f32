using System.Security.Cryptography;
using System.Security.Authentication;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using PrineVia.PKI;
using PrineVia.Xades;
using System.Net.Sockets;

#pragma warning disable 1591

namespace PrineVia
{
    #region types
    /*
     * BellariaCryptoService contracts types
     */
    /// <summary>
    ///     cryptography service general log mode
    /// </summary>
    public enum BellariaCryptoServiceLogMode : int
    {
        /// <summary>
        /// The levels grow with the int value, from no logging (0) through errors only (1) to full
        /// logging (2). Callers comparing levels rely on this order.
        /// </summary>
        NO = 0,
        ERRORS = 1,
        FULL = 2
    }


    /// <summary>
    /// ASN.1 Tag classes.
    /// </summary>
    public enum TagClasses : int
    {
        /// <summary>Universal tag.</summary>
        Universal = 0,
        /// <summary>Application tag.</summary>
        Application = 1,
        /// <summary>Context-specific tag.</summary>
        ContextSpecific = 2,
        /// <summary>Private tag.</summary>
        Private = 3
    }

    /// <summary>
    /// Constructed. Whether the tags value is constructed or primitive.
    /// </summary>
    public enum TagConstructed : int
    {
        /// <summary>Primitive ASN.1 value.</summary>
        Primitive = 0,
        /// <summary>Constructed ASN.1 value.</summary>
        Constructed = 1
    }

    /// <summary>
    /// Common universal data tag names.
    /// </summary>
    public enum UniversalTags : int
    {
        /// <summary>tag = 0x0</summary>
        Eoc = 0,
        /// <summary>tag = 0x1</summary>
        Boolean = 1,
        /// <summary>tag = 0x2</summary>
        Integer = 2,
        /// <summary>tag = 0x3</summary>
        BitString = 3,
        /// <summary>tag = 0x4</summary>
        OctetString = 4,
        /// <summary>tag = 0x5</summary>
        NullTag = 5,
        /// <summary>tag = 0x6</summary>
        Oid = 6,
        /// <summary>tag = 0x7</summary>
        ObjDescriptor = 7,
        /// <summary>tag = 0x8</summary>
        External = 8,
        /// <summary>tag = 0x9</summary>
        Real = 9,
        /// <summary>tag = 0xA</summary>
        Enumerated = 10,
        /// <summary>tag = 0xB</summary>
        Embedded_Pdv = 11,
        /// <summary>tag = 0xC</summary>
        Utf8String = 12,
        /// <summary>tag = 0x10</summary>
        Sequence = 16,
        /// <summary>tag = 0x11</summary>
        Set = 17,
        /// <summary>tag = 0x12</summary>
        NumericString = 18,
        /// <summary>tag = 0x13</summary>
        PrintableString = 19,
        /// <summary>tag = 0x14</summary>
        T61String = 20,
        /// <summary>tag = 0x15</summary>
        VideotexString = 21,
        /// <summary>tag = 0x16</summary>
        IA5String = 22,
        /// <summary>tag = 0x17</summary>
        UtcTime = 23,
        /// <summary>tag = 0x18</summary>
        GeneralizedTime = 24,
        /// <summary>tag = 0x19</summary>
        GraphicString = 25,
        /// <summary>tag = 0x1A</summary>
        VisibleString = 26,
        /// <summary>tag = 0x1B</summary>
        GeneralString = 27,
        /// <summary>tag = 0x1C</summary>
        UniversalString = 28,
        /// <summary>tag = 0x1E</summary>
        BmpString = 30
    }

    /// <summary>
    /// The values grow with the amount of certificate data included: none (0), the end certificate
    /// only (1), the full chain (2). An unset field means No.
    /// </summary>
    public enum CertInclude : int
    {
        No = 0,
        OnlyEndCert = 1,
        FullChain = 2
    }
    #endregion types

    #region interfaces
    /// <summary>
    /// The certificate can be given by id string or by certificate object. hashAlgorithm is an
    /// optional parameter defaulting to null, so callers may omit it.
    /// </summary>
    public interface IBellariaCryptoProvider
    {
        /// <summary>
        /// Подпись данных: вычисление хэша указанным алгоритмом и подпись средствами crypto модуля
        /// </summary>
        byte[] SignData(byte[] data, string certId, BellariaHashAlgorithm hashAlgorithm = null);

        /// <summary>
        /// Подпись данных: вычисление хэша указанным алгоритмом и подпись средствами crypto модуля
        /// </summary>
        byte[] SignData(byte[] data, PKI.BellariaX509Certificate certificate, BellariaHashAlgorithm hashAlgorithm = null);

        /// <summary>
        /// Вычисление хэша данных
        /// </summary>
        byte[] HashData(byte[] data, BellariaHashAlgNameIdentifierType algorithmIdentifierType, object algorithmIdentifier);

        /// <summary>
        /// Подпись хэша данных (выч-хэша экз-ка через CreateHash)
        /// </summary>
        byte[] SignHash(byte[] computedHash, PKI.BellariaX509Certificate certificate);

        /// <summary>
        /// Проверка подписанных данных
        /// </summary>
        bool VerifyData(byte[] data, string signatureBase64ValueString, string certBase64RawDataString, out string errorMsg, BellariaHashAlgorithm hashAlgorithm = null);

        /// <summary>
        /// Same check as the Base64 overload, but it takes the raw signature bytes. On failure the
        /// reason is returned through errorMsg.
        /// </summary>
        bool VerifyData(byte[] data, byte[] signatureValue, string certBase64RawDataString, out string errorMsg, BellariaHashAlgorithm hashAlgorithm = null);
    }
    #endregion interfaces

    #region CallbackData
    /// <summary>
    /// As an IDispatch-only interface, COM clients call members late through their DispId, so the
    /// DispId values form the contract and must not change.
    /// </summary>
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICryptoEventHandler
    {
        /// <summary>
        /// DispId 0 is the COM default member, so a script calling the handler object directly
        /// reaches OnNeedCert.
        /// </summary>
        [System.Runtime.InteropServices.DispId(0)]
        void OnNeedCert(object eventArgs);
    }

    #endregion CallbackData

    /// <summary>
    /// The algorithmIdentifier argument of HashData is typed object so it can carry a name, a URL,
    /// an OID as Oid or string, or a certificate. This value says which one it is.
    /// </summary>
    public enum BellariaHashAlgNameIdentifierType : int
    {
        /// <summary>
        /// по имени
        /// </summary>
        Name = 0,
        /// <summary>
        ///  по url
        /// </summary>
        Url = 1,
        /// <summary>
        /// по OID (Oid or string)
        /// </summary>
        OID = 2,
        /// <summary>
        ///  по сертификату, получать НА из сертификата
        /// </summary>
        Certificate = 3
    }
}
#pragma warning restore 1591
