namespace PrineVia.PKI
{
    /// <summary>
    /// Specify the CryptoGuidStoreLocation that you want to open.
    /// </summary>
    public enum BellariaStoreLocation : int
    {
        /// <summary>
        /// No valid system store location.
        /// </summary>
        [System.ComponentModel.Description("")] //NONE
        None = 0,

        /// <summary>
        /// CryptoGuidStore for the current user.
        /// </summary>
        [System.ComponentModel.Description("sscu")] //CURRENT_USER
        CurrentUser = 1,

        /// <summary>
        /// CryptoGuidStore for the current service account.
        /// </summary>
        [System.ComponentModel.Description("sscs")] //CURRENT_SERVICE
        CurrentService = 2,

        /// <summary>
        /// CryptoGuidStore for the local computer.
        /// </summary>
        [System.ComponentModel.Description("sslm")] //LOCAL_MACHINE
        LocalMachine = 3,

        /// <summary>
        /// CryptoGuidStore for the local computer as configured by group policy.
        /// </summary>
        [System.ComponentModel.Description("sslmgp")] //LOCAL_MACHINE_GROUP_POLICY
        LocalMachineGroupPolicy = 4,

        /// <summary>
        /// CryptoGuidStore for the current user as configured by group policy.
        /// </summary>
        [System.ComponentModel.Description("sscugp")] //CURRENT_USER_GROUP_POLICY
        CurrentUserGroupPolicy = 5,

        /// <summary>
        /// CryptoGuidStore associated with system services.
        /// </summary>
        [System.ComponentModel.Description("sss")] //SERVICES
        Services = 6,

        /// <summary>
        /// Multi-user CryptoGuidStore.
        /// </summary>
        [System.ComponentModel.Description("ssu")] //USERS
        Users = 7,

        /// <summary>
        /// CryptoGuidStore for the Enterprise CryptoGuidStore Domain.
        /// </summary>
        [System.ComponentModel.Description("sslme")] //LOCAL_MACHINE_ENTERPRISE
        LocalMachineEnterprise = 8,

        /// <summary>
        /// Every location pairs a numeric code with a Description tag. A new value needs both, or
        /// code that reads the tag gets nothing for it.
        /// </summary>
        [System.ComponentModel.Description("remote")] //REMOTE
        Remote = 9
    }
}
