namespace PrineVia.Xades
{
    /// <summary>
    /// Enumerated type to specify the type of signature you wish to use during
    /// calls to either Sign() or Verify() functions.
    /// </summary>
    public enum KnownSignatureStandard : int
    {
        /// <summary>
        /// Passed as int codes. XmlDsig is 0, so an unset field means XmlDsig.
        /// </summary>
        XmlDsig = 0,
        Xades = 1
    }

    public enum KnownQualifier : int
    {
        /// <summary>
        /// 0 is the default of an unset field, so Uninitalized is what a new value holds.
        /// </summary>
        Uninitalized = 0,
        OIDAsURI = 1,
        OIDAsURN = 2
    }

    /// <summary>
    /// Enumerated type containing well-known 'Status' attribute values for response tokens.
    /// </summary>
    public enum KnownTsaResponsePkiStatus : int
    {
        Granted = 0, // Strong recommendation: If the timestamp request was successful, this value should be granted
        GrantedWithMods = 1,
        Rejection = 2,
        Waiting = 3,
        RevocationWarning = 4,
        RevocationNotification = 5
    }
}
