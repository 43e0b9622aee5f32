/*
 * Holds the settings of a background service and moves them between the configuration form, a
 * UTF-16 INI file and the registry Run key that starts the service at logon. Nearly every setting
 * lives in a static field, so every instance of the class reads and writes the same values; only
 * proxyType and the four string lists belong to the instance. The form pushes values in through
 * the Assign methods and reads them back through the Get methods. ParseConfigFile first resets
 * everything with Clear, then strips comments, splits the text into bracketed sections and hands
 * each key=value row to ReadLong, ReadBool or ReadString. WriteConfigFile writes the same sections
 * back in a fixed layout. ReadLoadAtStartup should run before SetLoadAtStartup, because it sets
 * NonElevatedUser, which SetLoadAtStartup checks before it touches the registry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Linq;
using System.ServiceProcess;

namespace RalraNor
{
    /// <summary>
    /// Сложный класс для чтения/записи содержимого файла конфигурации
    /// </summary>
    internal class ConfigFileParser
    {
        /// <summary>
        /// These static initializers run when the class is first used. InstalledAsService queries
        /// the service list, and GetInstallDir reads the registry key; if that key is missing,
        /// InstallDir stays empty.
        /// </summary>
        public static bool IsService = InstalledAsService();
        /// <summary>
        /// On/off settings are kept as UInt32 0 or 1, the same form in which they are written to
        /// the file; each Get method returns true for any non-zero value, and each bool Assign
        /// method stores exactly 1 or 0.
        /// </summary>
        private static UInt32 uiShowTrayIcon = 1;
        /// <summary>
        /// ParseConfigFile enforces the 0..3 range through ReadLong and rejects 4 or more;
        /// AssignLogMode stores whatever it is given.
        /// </summary>
        private static UInt32 uiLogMode = 0;     // 0..3
        private static UInt32 uiIgnoreUnknownRevocationStatus = 0;	// 0 or 1, свойство объекта говорит
        // чем следует игнорировать результат проверки отзыва сертификата со статусом UnknownRevocation
        // если установлено значение 1 - продолжить выполнение цепочки как ничего не произошло
        static UInt32 uiCheckSignCertExpired = 1;	// 0 or 1 // проверка актуальности сертификата,
        // которым подписаны списки отзыва или ответ OCSP-сервиса
        static UInt32 uiFullCheckSignCert = 0;		// 0 or 1 // полная проверка сертификата,
        // которым подписаны списки отзыва или ответ OCSP-сервиса.
        // Свойство CheckSignCertExpired уже не проверяется
        static UInt32 uiAllowRemoteServerStoragesAccess = 0;	// 0 or 1 разрешить серверу обращаться к
        // хранилищам на других машинах
        static UInt32 uiAllowRemotePrivateKeyAccess = 0;	// 0 or 1 разрешить серверу обращаться к
        // закрытым ключам на других машинах
        static UInt32 uiForceCRLDownload = 0;	// 0 or 1 // загружать списки отзыва принудительно,
        // игнорируя НextUpdate. Отключенная опция не рекомендуется. 
        static UInt32 uiUseOnlyCustomCDPs = 0;	// 0 or 1 // Не использовать CRLDistributionPoint из сертификата
        // вместо этого, использовать CRLDistributionPoin, указанную пользователем
        // создать CustomCRLDistributionPoints и добавить список
        static UInt32 uiCheckOCSP = 0;			// 0 or 1 // проверять сертификаты на отзыв с помощью OCSP
        /// <summary>
        /// Defaults to 1, and Clear sets it back to 1, so a file without an UnloadPFXAfterUsage row
        /// leaves the option on.
        /// </summary>
        static UInt32 uiUnloadPFXAfterUsage = 1;
        static UInt32 uiAllowServicePrivateKeyAccess = 0;	// 0 or 1 	разрешить серверу обращаться к
													// закрытым ключам на локальной машине
        static UInt32 uiGeneralTimeout = 30000;
        /// <summary>
        /// The timeout values are stored and written without conversion; when the file is read,
        /// each must lie between 0 and int.MaxValue, so a value such as 3000000000 fits in a UInt32
        /// but is rejected there.
        /// </summary>
        static UInt32 uiOCSPTimeout = 30000;
        static UInt32 uiTSPTimeout = 30000;
        static UInt32 uiCRLTimeout = 30000;
        /// <summary>
        /// HTTP defaults to on and HTTPS to off; ParseConfigFile accepts ports from 0 to 65535.
        /// </summary>
        static UInt32 uiEnableHttp = 1;
        static UInt32 uiEnableHttps = 0;
        static UInt32 uiHttpPort = 8080;
        static UInt32 uiHttpsPort = 8081;
        static UInt32 uiEnableDedicatedHttpPort = 0;
        static UInt32 uiEnableDedicatedHttpsPort = 0;
        static UInt32 uiEnableAuth = 0;
        /// <summary>
        /// The user name is stored in plain form; the password field holds whatever
        /// AssignAuthPassword produced (usually a 40-character hex SHA-1 digest) or the raw text of
        /// the AuthPassword row.
        /// </summary>
        static string strAuthUsername = "";
        static string strAuthPassword = "";
        /// <summary>
        /// Used as the value name under the registry Run key, both when the autostart entry is
        /// written or deleted and when its presence is checked.
        /// </summary>
        public const string strRegistryKeyName = "BrirariaCryptoSvc";
        private static string strPipeName = "";
        private static string strHostNameTLS = "";
        /// <summary>
        /// The pipe starts out enabled, and Clear restores that default before each parse.
        /// </summary>
        private static UInt32 uiEnablePipe = 1;
        private static string strProxyLogin = "";
        private static string strProxyPassword = "";
        private static string strProxyAddress = "";
        /// <summary>
        /// Port 80 is the default; when read from the file the port must be 1..65535, so a stored 0
        /// makes the whole parse fail.
        /// </summary>
        private static UInt32 uiProxyPort = 80;
        /// <summary>
        /// The default log file name has no directory part; Clear restores it before each parse.
        /// </summary>
        private static string strLogFileName = "BrirariaCryptoSvc.log";
        private static string strOCSPFileName = "";
        /* 
         * Настройка mod_spki
         */
        private static string strDefaultModule = "";
        /// <summary>
        /// ParseConfigFile accepts EncryptionAlg values from 0 to 4 only.
        /// </summary>
        private static UInt32 uiMod_Spki_EncryptionAlg = 0;
        private static UInt32 uiMod_Spki_UpdateCrl = 0;
        private static UInt32 uiMod_Spki_LoadAnyProfile = 0;
        private static UInt32 uiMod_Spki_UseAIACDP = 0;
        private static UInt32 uiMod_Spki_InitVerifyContext = 0;
        static UInt32 uiEnableCertMan = 0;
        static string strCertManUrl = "";
        /// <summary>
        /// ParseConfigFile accepts CertInclude values from 0 to 2 only.
        /// </summary>
        static UInt32 uiCertInclude = 0;
        static string strTSPUrl = "";
        /// <summary>
        /// Unlike the settings above, the lists belong to each instance; Clear and ParseConfigFile
        /// put in new List objects, so a reference taken earlier keeps the old contents.
        /// </summary>
        public List<string> strMod_Spki_UpdateCrlProfileList = new List<string>(0);
        /*	Свойство : ExtensionsList     */
        public List<string> strExtensionsList = new List<string>(0);
        /*  Свойство : CustomCDPList      */
        public List<string> strCustomCDPList = new List<string>(0);
        /*  Свойство : ErrorHandlersList  */
        public List<string> strErrorHandlersList = new List<string>(0);
        /// <summary>
        /// Not stored in the INI file; it mirrors the presence of the Run registry value and is
        /// filled by ReadLoadAtStartup and pushed back by SetLoadAtStartup.
        /// </summary>
        static bool bLoadAtStartup = false;
        //--------------------------------------------
        //метод устанавливает свойства объекта на значения по умолчанию
        private void Clear()
        {
            // Gives every setting the same value as its field initializer; ParseConfigFile calls
            // this first, so any key missing from the file ends up at its default rather than at
            // the value left by an earlier read.
            uiShowTrayIcon = 1;
            uiLogMode = 0;
            uiIgnoreUnknownRevocationStatus = 0;
            uiCheckSignCertExpired = 1;
            uiFullCheckSignCert = 0;
            uiAllowRemoteServerStoragesAccess = 0;
            uiAllowRemotePrivateKeyAccess = 0;
            uiForceCRLDownload = 0;
            uiUseOnlyCustomCDPs = 0;
            uiCheckOCSP = 0;
            uiAllowServicePrivateKeyAccess = 0;
            strLogFileName = "BrirariaCryptoSvc.log";
            strOCSPFileName = "";
            strPipeName = "";

            //Списки
            strExtensionsList = new List<string>(0);
            strCustomCDPList = new List<string>(0);
            strErrorHandlersList = new List<string>(0);
            uiEnableHttp = 1;
            uiEnableHttps = 0;
            uiEnableDedicatedHttpPort = 0;
            uiEnableDedicatedHttpsPort = 0;
            uiHttpPort = 8080;
            uiHttpsPort = 8081;
            uiEnableAuth = 0;
            strAuthUsername = "";
            strAuthPassword = "";
            uiEnablePipe = 1;
            strDefaultModule = "";
            uiMod_Spki_EncryptionAlg = 0;
            uiMod_Spki_UpdateCrl = 0;
            uiMod_Spki_LoadAnyProfile = 0;
            uiMod_Spki_UseAIACDP = 0;
            uiMod_Spki_InitVerifyContext = 0;
            uiUnloadPFXAfterUsage = 1;
            strMod_Spki_UpdateCrlProfileList = new List<string>();

            uiEnableCertMan = 0;
            strCertManUrl = "";
            uiCertInclude = 0;
            strTSPUrl = "";
            uiGeneralTimeout = 30000;
            uiOCSPTimeout = 30000;
            uiTSPTimeout = 30000;
            uiCRLTimeout = 30000;
            // proxyType is an instance field, so only the instance being parsed is reset here; the
            // static proxy login, address and port are reset for all instances.
            proxyType = ProxyType.ProxyTypeNone;
            strProxyLogin = "";
            strProxyPassword = "";
            strProxyAddress = "";
            uiProxyPort = 80;
        }	//Clear()
        //  Методы, привязанные к кнопкам, флаг-кнопкам и т.д.
        //--------------------------------------------
        public void AssignProxyAddress(string proxyAddress)
        {
            // These setters write straight into the static fields without any checks, so the
            // change is seen at once by every instance and is stored in the file at the next
            // write.
            ConfigFileParser.strProxyAddress = proxyAddress;
        }
        //--------------------------------------------
        public void AssignProxyLogin(string proxyLogin)
        {
            ConfigFileParser.strProxyLogin = proxyLogin;
        }
        //--------------------------------------------
        public void AssignProxyPassword(string proxyPassword)
        {
            ConfigFileParser.strProxyPassword = proxyPassword;
        }
        //--------------------------------------------
        public void AssignProxyPort(UInt32 ProxyPort)
        {
            // No range check here: a port outside 1..65535 is stored and written as it is, but the
            // next ParseConfigFile of that file throws in ReadLong and returns false.
            ConfigFileParser.uiProxyPort = ProxyPort;
        }
        //--------------------------------------------
        private ProxyType proxyType;
        public void AssignProxyType(int proxyTypeValue)
        {
            // The integer is cast to ProxyType without checking; WriteConfigFile writes it back as
            // an integer, and ParseConfigFile accepts only 0..3.
            this.proxyType = (ProxyType)proxyTypeValue;
        }

        //--------------------------------------------
        public void AssignLogMode(UInt32 LogMode)
        {
            // The value is not checked against the 0..3 range that ParseConfigFile enforces.
            ConfigFileParser.uiLogMode = LogMode;
        }
        //--------------------------------------------
        public UInt32 GetLogMode()
        {
            return ConfigFileParser.uiLogMode;
        }
        //--------------------------------------------
        public void AssignLogFileName(string LogFileName)
        {
            // No check is made on the name; it is written as the LogFile row.
            ConfigFileParser.strLogFileName = LogFileName;
        }
        //--------------------------------------------------------
        public void AssignCertInclude(UInt32 CertInclude)
        {
            // Stored without a check; ParseConfigFile later requires 0..2.
            ConfigFileParser.uiCertInclude = CertInclude;
        }
        //--------------------------------------------------------
        public UInt32 GetCertInclude()
        {
            return ConfigFileParser.uiCertInclude;
        }
        //--------------------------------------------------------
        public void AssignTSPUrl(string TspUrl)
        {
            ConfigFileParser.strTSPUrl = TspUrl;
        }
        //--------------------------------------------
        public void AssignOCSPFileName(string OCSPFileName)
        {
            ConfigFileParser.strOCSPFileName = OCSPFileName;
        }
        //--------------------------------------------
        public void AssignGeneralTimeout(decimal generalTimeout)
        {
            // The explicit decimal-to-UInt32 cast drops the fraction, so 1500.7 becomes 1500, and
            // it throws OverflowException for negative values or values above UInt32.MaxValue.
            ConfigFileParser.uiGeneralTimeout = (UInt32)generalTimeout;
        }
        //--------------------------------------------
        public void AssignCRLTimeout(decimal CRLTimeout)
        {
            // Same conversion as AssignGeneralTimeout: the fraction is dropped and negative input
            // throws OverflowException.
            ConfigFileParser.uiCRLTimeout = (UInt32)CRLTimeout;
        }
        //--------------------------------------------
        public void AssignOCSPTimeout(decimal OCSPTimeout)
        {
            ConfigFileParser.uiOCSPTimeout = (UInt32)OCSPTimeout;
        }
        //--------------------------------------------
        public void AssignTSPTimeout(decimal TSPTimeout)
        {
            ConfigFileParser.uiTSPTimeout = (UInt32)TSPTimeout;
        }
        //--------------------------------------------
        public void AssignEnableCertMan(bool enableCertMan)
        {
            // The bool is stored as 1 or 0, the form the file uses for EnableCertMan.
            if (enableCertMan)
                ConfigFileParser.uiEnableCertMan = 1;
            else
                ConfigFileParser.uiEnableCertMan = 0;
        }
        //--------------------------------------------
        public void AssignCertManUrl(string certManUrl)
        {
            ConfigFileParser.strCertManUrl = certManUrl;
        }
        //--------------------------------------------
        public void AssignPipeName(string PipeName)
        {
            // An empty pipe name is stored and written as an empty PipeName row.
            ConfigFileParser.strPipeName = PipeName;
        }

        //--------------------------------------------
        public void AssignHostNameTLS(string HostNameTLS)
        {
            ConfigFileParser.strHostNameTLS = HostNameTLS;
        }
        //--------------------------------------------
        public void AssignDefaultModule(string DefaultModule)
        {
            // The name is written as the DefaultModule row; GetModulesList lists the DLL file
            // names that can be chosen.
            ConfigFileParser.strDefaultModule = DefaultModule;
        }
        //--------------------------------------------
        public void AssignIgnoreUnknownRevocationStatus(bool IgnoreUnknownRevocationStatus)
        {
            if (IgnoreUnknownRevocationStatus)
                ConfigFileParser.uiIgnoreUnknownRevocationStatus = 1;
            else
                ConfigFileParser.uiIgnoreUnknownRevocationStatus = 0;
        }
        //--------------------------------------------
        public void AssignCheckSignCertExpired(bool CheckSignCertExpired)
        {
            if (CheckSignCertExpired)
                ConfigFileParser.uiCheckSignCertExpired = 1;
            else
                ConfigFileParser.uiCheckSignCertExpired = 0;
        }
        //--------------------------------------------
        public void AssignFullCheckSignCert(bool FullCheckSignCert)
        {
            if (FullCheckSignCert)
                ConfigFileParser.uiFullCheckSignCert = 1;
            else
                ConfigFileParser.uiFullCheckSignCert = 0;
        }
        //--------------------------------------------
        public void AssignAllowRemoteServerStoragesAccess(bool AllowRemoteServerStoragesAccess)
        {
            if (AllowRemoteServerStoragesAccess)
                ConfigFileParser.uiAllowRemoteServerStoragesAccess = 1;
            else
                ConfigFileParser.uiAllowRemoteServerStoragesAccess = 0;
        }
        //--------------------------------------------
        public void AssignAllowRemotePrivateKeyAccess(bool AllowRemotePrivateKeyAccess)
        {
            if (AllowRemotePrivateKeyAccess)
                ConfigFileParser.uiAllowRemotePrivateKeyAccess = 1;
            else
                ConfigFileParser.uiAllowRemotePrivateKeyAccess = 0;
        }
        //--------------------------------------------
        public void AssignForceCRLDownload(bool ForceCRLDownload)
        {
            if (ForceCRLDownload)
                ConfigFileParser.uiForceCRLDownload = 1;
            else
                ConfigFileParser.uiForceCRLDownload = 0;
        }
        //--------------------------------------------
        public void AssignUseOnlyCustomCDPs(bool UseOnlyCustomCDPs)
        {
            if (UseOnlyCustomCDPs)
                ConfigFileParser.uiUseOnlyCustomCDPs = 1;
            else
                ConfigFileParser.uiUseOnlyCustomCDPs = 0;
        }
        //--------------------------------------------
        public void AssignUnloadPFXAfterUsage(bool UnloadPFXAfterUsage)
        {
            if (UnloadPFXAfterUsage)
                ConfigFileParser.uiUnloadPFXAfterUsage = 1;
            else
                ConfigFileParser.uiUnloadPFXAfterUsage = 0;
        }
        //--------------------------------------------
        public void AssignAllowServicePrivateKeyAccess(bool AllowServicePrivateKeyAccess)
        {
            if (AllowServicePrivateKeyAccess)
                ConfigFileParser.uiAllowServicePrivateKeyAccess = 1;
            else
                ConfigFileParser.uiAllowServicePrivateKeyAccess = 0;
        }
        //--------------------------------------------
        public void AssignCheckOCSP(bool CheckOCSP)
        {
            if (CheckOCSP)
                ConfigFileParser.uiCheckOCSP = 1;
            else
                ConfigFileParser.uiCheckOCSP = 0;
        }
        //--------------------------------------------
        public void AssignEnableHttp(bool enable)
        {
            if (enable)
                ConfigFileParser.uiEnableHttp = 1;
            else
                ConfigFileParser.uiEnableHttp = 0;
        }
        //--------------------------------------------
        public void AssignEnableDedicatedHttpPort(bool enable)
        {
            if (enable)
                ConfigFileParser.uiEnableDedicatedHttpPort = 1;
            else
                ConfigFileParser.uiEnableDedicatedHttpPort = 0;
        }
        //--------------------------------------------
        public void AssignEnableDedicatedHttpsPort(bool enable)
        {
            if (enable)
                ConfigFileParser.uiEnableDedicatedHttpsPort = 1;
            else
                ConfigFileParser.uiEnableDedicatedHttpsPort = 0;
        }
        //--------------------------------------------
        public void AssignEnableHttps(bool enable)
        {
            if (enable)
                ConfigFileParser.uiEnableHttps = 1;
            else
                ConfigFileParser.uiEnableHttps = 0;
        }
        //--------------------------------------------
        public void AssignMod_Spki_EncryptionAlg(UInt32 mod_Spki_EncAlg)
        {
            // The algorithm number is stored as given; only values 0..4 are accepted when the file
            // is read back.
            ConfigFileParser.uiMod_Spki_EncryptionAlg = mod_Spki_EncAlg;
        }
        //--------------------------------------------
        public void AssignMod_Spki_UpdateCrl(bool mod_Spki_UpdateCrl)
        {
            if (mod_Spki_UpdateCrl)
                ConfigFileParser.uiMod_Spki_UpdateCrl = 1;
            else
                ConfigFileParser.uiMod_Spki_UpdateCrl = 0;
        }
        //--------------------------------------------
        public void AssignMod_Spki_UseAIACDP(bool mod_Spki_UseAIACDP)
        {
            if (mod_Spki_UseAIACDP)
                ConfigFileParser.uiMod_Spki_UseAIACDP = 1;
            else
                ConfigFileParser.uiMod_Spki_UseAIACDP = 0;
        }
        //---------------------------------------------
        public void AssignMod_Spki_LoadAnyProfile(bool mod_Spki_LoadAnyProfile)
        {
            if (mod_Spki_LoadAnyProfile)
                ConfigFileParser.uiMod_Spki_LoadAnyProfile = 1;
            else
                ConfigFileParser.uiMod_Spki_LoadAnyProfile = 0;
        }
        //--------------------------------------------
        public void AssignMod_Spki_InitVerifyContext(bool mod_Spki_InitVerifyContext)
        {
            if (mod_Spki_InitVerifyContext)
                ConfigFileParser.uiMod_Spki_InitVerifyContext = 1;
            else
                ConfigFileParser.uiMod_Spki_InitVerifyContext = 0;
        }

        //--------------------------------------------
        public void AssignEnablePipe(bool enable)
        {
            if (enable)
                ConfigFileParser.uiEnablePipe = 1;
            else
                ConfigFileParser.uiEnablePipe = 0;
        }
        //--------------------------------------------
        public void AssignHttpPort(decimal val)
        {
            // The cast drops any fraction and throws OverflowException for negative input; values
            // above 65535 are stored but rejected on the next parse.
            ConfigFileParser.uiHttpPort = (UInt32)val;
        }
        //--------------------------------------------
        public void AssignHttpsPort(decimal val)
        {
            // Same conversion and limits as AssignHttpPort.
            ConfigFileParser.uiHttpsPort = (UInt32)val;
        }
        //--------------------------------------------
        public void AssignEnableAuth(bool enable)
        {
            if (enable)
                ConfigFileParser.uiEnableAuth = 1;
            else
                ConfigFileParser.uiEnableAuth = 0;
        }
        //--------------------------------------------
        public void AssignAuthUsername(string val)
        {
            ConfigFileParser.strAuthUsername = val;
        }
        //--------------------------------------------
        public void AssignAuthPassword(string val)
        {
            // Input of exactly 40 characters, whatever its content, is kept unchanged as an
            // existing digest; any other length is hashed, so "secret" (6 characters) becomes its
            // 40-character lowercase hex SHA-1. A null value throws NullReferenceException at the
            // Length check.
            strAuthPassword = (val.Length != 40) ? SHA1Hash(val) : val;
        }

        public void AssignLoadAtStartup(bool loadAtStartUp)
        {
            // Changes only the in-memory flag; the registry follows at the next
            // WriteCommonConfigFile or WriteUserConfigFile.
            bLoadAtStartup = loadAtStartUp;
        }
        //  Методы, возвращающие значения ---------------
        //--------------------------------------------
        public bool GetLoadAtStartup()
        {
            return bLoadAtStartup;
        }
        //--------------------------------------------
        public bool GetIgnoreUnknownRevocationStatus()
        {
            // Any non-zero stored value counts as enabled, though Assign and ReadBool only ever
            // store 0 or 1.
            if (ConfigFileParser.uiIgnoreUnknownRevocationStatus == 0)
                return false;
            return true;
        }
        //--------------------------------------------
        public bool GetCheckSignCertExpired()
        {
            if (ConfigFileParser.uiCheckSignCertExpired == 0)
                return false;
            return true;
        }
        //--------------------------------------------
        public bool GetFullCheckSignCert()
        {
            if (ConfigFileParser.uiFullCheckSignCert == 0)
                return false;
            return true;
        }
        //--------------------------------------------
        public bool GetAllowRemoteServerStoragesAccess()
        {
            if (ConfigFileParser.uiAllowRemoteServerStoragesAccess == 0)
                return false;
            return true;
        }
        //--------------------------------------------
        public bool GetAllowRemotePrivateKeyAccess()
        {
            if (ConfigFileParser.uiAllowRemotePrivateKeyAccess == 0)
                return false;
            return true;
        }
        //--------------------------------------------
        public bool GetForceCRLDownload()
        {
            if (ConfigFileParser.uiForceCRLDownload == 0)
                return false;
            return true;
        }
        //--------------------------------------------
        public bool GetUseOnlyCustomCDPs()
        {
            if (ConfigFileParser.uiUseOnlyCustomCDPs == 0)
                return false;
            return true;
        }
        //--------------------------------------------
        public bool GetAllowServicePrivateKeyAccess()
        {
            if (ConfigFileParser.uiAllowServicePrivateKeyAccess == 0)
                return false;
            return true;
        }
        //--------------------------------------------
        public bool GetCheckOCSP()
        {
            if (ConfigFileParser.uiCheckOCSP == 0)
                return false;
            return true;
        }
        //--------------------------------------------
        public bool GetUnloadPFXAfterUsage()
        {
            if (ConfigFileParser.uiUnloadPFXAfterUsage == 0)
                return false;
            return true;
        }
        //--------------------------------------------
        public string GetLogFileName()
        {
            // Returns the name as stored, which may be the default set by Clear or the LogFile row
            // from the file.
            return ConfigFileParser.strLogFileName;
        }
        //--------------------------------------------------------
        public string GetTspUrl()
        {
            return ConfigFileParser.strTSPUrl;
        }
        //--------------------------------------------
        public string GetOCSPFileName()
        {
            return ConfigFileParser.strOCSPFileName;
        }
        //--------------------------------------------
        public string GetPipeName()
        {
            return ConfigFileParser.strPipeName;
        }
        //--------------------------------------------
        public string GetDefaultModule()
        {
            return ConfigFileParser.strDefaultModule;
        }
        //--------------------------------------------
        public string GetCertManUrl()
        {
            return ConfigFileParser.strCertManUrl;
        }
        //--------------------------------------------
        public bool GetCertManEnabled()
        {
            if (ConfigFileParser.uiEnableCertMan == 0)
                return false;
            return true;
        }
        //--------------------------------------------
        public decimal GetGeneralTimeout()
        {
            // The UInt32 is widened to decimal, matching the decimal taken by
            // AssignGeneralTimeout, so a value can go out and back without being converted by the
            // caller.
            return ConfigFileParser.uiGeneralTimeout;
        }
        //--------------------------------------------
        public decimal GetCRLTimeout()
        {
            return ConfigFileParser.uiCRLTimeout;
        }
        //--------------------------------------------
        public decimal GetOCSPTimeout()
        {
            return ConfigFileParser.uiOCSPTimeout;
        }
        //--------------------------------------------
        public decimal GetTSPTimeout()
        {
            return ConfigFileParser.uiTSPTimeout;
        }
        //--------------------------------------------
        public void AssignShowTrayIcon(bool ShowTrayIcon)
        {
            if (ShowTrayIcon)
                ConfigFileParser.uiShowTrayIcon = 1;
            else
                ConfigFileParser.uiShowTrayIcon = 0;
        }
        //--------------------------------------------
        public bool GetShowTrayIcon()
        {
            if (ConfigFileParser.uiShowTrayIcon == 0)
                return false;
            return true;
        }
        //--------------------------------------------
        //Методы, работающие со списками
        //--------------------------------------------
        public void AssignExtensionsList(ListBox.ObjectCollection listBoxItems)
        {
            // The same list object is emptied and refilled; each item is cast to string, so a
            // non-string item throws InvalidCastException partway through, leaving the list partly
            // filled.
            strExtensionsList.Clear();
            foreach (string s in listBoxItems)
                strExtensionsList.Add(s);
        }
        //--------------------------------------------
        public ProxyType GetProxyType()
        {
            // Returns this instance's proxy type, which unlike the other proxy settings is not
            // shared between instances.
            return proxyType;
        }
        //--------------------------------------------
        public string GetProxyAddress()
        {
            return ConfigFileParser.strProxyAddress;
        }
        //--------------------------------------------
        public string GetProxyLogin()
        {
            return ConfigFileParser.strProxyLogin;
        }
        //--------------------------------------------
        public string GetProxyPassword()
        {
            return ConfigFileParser.strProxyPassword;
        }
        //--------------------------------------------
        public UInt32 GetProxyPort()
        {
            // Returns the port as stored; it is 80 until a file or AssignProxyPort changes it.
            return ConfigFileParser.uiProxyPort;
        }
        //--------------------------------------------
        public bool GetEnableHttp()
        {
            if (ConfigFileParser.uiEnableHttp == 0)
                return false;
            return true;
        }
        //--------------------------------------------
        public bool GetEnableDedicatedHttpPort()
        {
            if (ConfigFileParser.uiEnableDedicatedHttpPort == 0)
                return false;
            return true;
        }
        //--------------------------------------------
        public bool GetEnableDedicatedHttpsPort()
        {
            if (ConfigFileParser.uiEnableDedicatedHttpsPort == 0)
                return false;
            return true;
        }
        //--------------------------------------------
        public bool GetEnableHttps()
        {
            if (ConfigFileParser.uiEnableHttps == 0)
                return false;
            return true;
        }
        //--------------------------------------------
        public UInt32 GetMod_Spki_EncryptionAlg()
        {
            // Returns the raw algorithm number; the meaning of each number is not defined in this
            // class.
            return ConfigFileParser.uiMod_Spki_EncryptionAlg;
        }
        //--------------------------------------------
        public bool GetMod_Spki_UpdateCrl()
        {
            if (ConfigFileParser.uiMod_Spki_UpdateCrl == 0)
                return false;
            return true;
        }
        //--------------------------------------------
        public bool GetMod_Spki_LoadAnyProfile()
        {
            if (ConfigFileParser.uiMod_Spki_LoadAnyProfile == 0)
                return false;
            return true;
        }
        //--------------------------------------------
        public bool GetMod_Spki_UseAIACDP()
        {
            if (ConfigFileParser.uiMod_Spki_UseAIACDP == 0)
                return false;
            return true;
        }
        //--------------------------------------------
        public bool GetMod_Spki_InitVerifyContext()
        {
            if (ConfigFileParser.uiMod_Spki_InitVerifyContext == 0)
                return false;
            return true;
        }

        public void AssignModSpkiUpdateCrlProfilesList(CheckedListBox.CheckedItemCollection listBoxItems)
        {
            // Only the checked items of the CheckedListBox are copied; unchecked profiles are left
            // out of the list and of the written section.
            strMod_Spki_UpdateCrlProfileList.Clear();
            foreach (string s in listBoxItems)
                strMod_Spki_UpdateCrlProfileList.Add(s);
        }
        //--------------------------------------------
        public bool GetEnablePipe()
        {
            if (ConfigFileParser.uiEnablePipe == 0)
                return false;
            return true;
        }
        //--------------------------------------------
        public decimal GetHttpPort()
        {
            // Widened to decimal to match the decimal argument of AssignHttpPort.
            return ConfigFileParser.uiHttpPort;
        }
        //--------------------------------------------
        public decimal GetHttpsPort()
        {
            return ConfigFileParser.uiHttpsPort;
        }
        //--------------------------------------------
        public bool GetEnableAuth()
        {
            if (ConfigFileParser.uiEnableAuth == 0)
                return false;
            return true;
        }
        //--------------------------------------------
        public string GetAuthUsername()
        {
            return ConfigFileParser.strAuthUsername;
        }
        //--------------------------------------------
        public string GetHostCert()
        {
            // The result of Utils.GetCertificateDomains is joined with Environment.NewLine into
            // one multi-line string, for example two domains give "a.example" + NewLine +
            // "b.example".
            var domains = Utils.GetCertificateDomains(null);
            return string.Join(Environment.NewLine, domains);
        }
        //--------------------------------------------
        public string GetAuthPassword()
        {
            // Returns the stored password form, normally the hex digest set by AssignAuthPassword
            // or the raw AuthPassword row from the file.
            return ConfigFileParser.strAuthPassword;
        }
        //--------------------------------------------
        public void AssignCustomCDPList(ListBox.ObjectCollection listBoxItems)
        {
            // Emptied and refilled in place, with the same string cast as AssignExtensionsList.
            strCustomCDPList.Clear();
            foreach (string s in listBoxItems)
            {
                strCustomCDPList.Add(s);
            }
        }
        //--------------------------------------------
        public void AssignErrorHandlersList(ListBox.ObjectCollection listBoxItems)
        {
            // Emptied and refilled in place; item order in the ListBox becomes the numbered order
            // in the written section.
            strErrorHandlersList.Clear();
            foreach (string s in listBoxItems)
            {
                strErrorHandlersList.Add(s);
            }
        }
        //--------------------------------------------
        //Методы, пишущие в файл конфигурации
        //--------------------------------------------
        public bool WriteCommonConfigFile()
        {
            //Общий файл конфигурации хранится в \ALLUSERSPROFILE\Application Data\CARMA\BrirariaCryptoSvcConfig.ini
            string strIniFileDir = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/CARMA";
            // The path is built with '/' separators on top of the Windows folder path; Windows
            // accepts the mixed separators.
            string strIniFileName = strIniFileDir + "/BrirariaCryptoSvcConfig.ini";
            //Проверяем наличие папки, в которую будем записывать файл
            if (!Directory.Exists(strIniFileDir))
            {
                // The folder must exist before StreamWriter can create the file inside it.
                Directory.CreateDirectory(strIniFileDir);
            }
            // The autostart value under HKEY_LOCAL_MACHINE is updated before the file is written,
            // and an exception from that registry step is not caught here, so the file would then
            // not be written.
            SetLoadAtStartup(Registry.LocalMachine, bLoadAtStartup);
            // Returns false when WriteConfigFile fails; WriteConfigFile has already shown the
            // error in a message box.
            return WriteConfigFile(strIniFileName);
        }
        //--------------------------------------------
        public bool WriteUserConfigFile()
        {
            //файл конфигурации для пользователя хранится в 
            //\Documents and Settings\UserName\Application Data\CARMA\BrirariaCryptoSvcConfig.ini
            string strIniFileDir = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/CARMA";
            // Same file name as the common file, but under the per-user application data folder.
            string strIniFileName = strIniFileDir + "/BrirariaCryptoSvcConfig.ini";

            //Проверяем наличие папки, в которую будем записывать файл
            if (!Directory.Exists(strIniFileDir))
            {
                Directory.CreateDirectory(strIniFileDir);
            }
            // The autostart value for the per-user file goes under HKEY_CURRENT_USER.
            SetLoadAtStartup(Registry.CurrentUser, bLoadAtStartup);
            return WriteConfigFile(strIniFileName);
        }

        private void SetLoadAtStartup(RegistryKey rootNode, bool value)
        {
            // Nothing is written when the program is installed as a service, or when
            // ReadLoadAtStartup has found that the user may not write to the Run key.
            if ((!IsService) && (!NonElevatedUser))
            {
                // The Run key is opened for writing and created if it does not exist, so the
                // SetValue or DeleteValue below always has a key.
                RegistryKey reg = rootNode.OpenSubKey(AutoRunRegPath, true);
                if (reg == null)
                    reg = rootNode.CreateSubKey(AutoRunRegPath);
                if (value)
                {
                    // The executable path depends on the operating system bitness: with InstallDir
                    // "C:\P" on 64-bit Windows the value is
                    // "C:\P\Service\x64\BrirariaCryptoSvc3.exe". If InstallDir is empty,
                    // Path.Combine yields the relative path "Service\x64\BrirariaCryptoSvc3.exe".
                    reg.SetValue(ConfigFileParser.strRegistryKeyName,
                        Path.Combine(InstallDir, "Service\\" + (Environment.Is64BitOperatingSystem ? "x64\\" : "x86\\") + "BrirariaCryptoSvc3.exe"));
                }
                else
                {
                    // DeleteValue throws when the value does not exist, so the presence is checked
                    // first.
                    if (reg.GetValue(ConfigFileParser.strRegistryKeyName) != null)
                        reg.DeleteValue(ConfigFileParser.strRegistryKeyName);
                }
                // The key is closed on both branches; an exception thrown before this line leaves
                // it to be released by the garbage collector.
                reg.Close();
            }
        }

        /// <summary>
        /// Public and writable, and filled once when the type is first used; GetModulesList and
        /// SetLoadAtStartup build their paths from it.
        /// </summary>
        public static string InstallDir = GetInstallDir();

        private static string GetInstallDir()
        {
            string value = string.Empty;

            // The 32-bit registry view is opened on purpose, so on 64-bit Windows the value is
            // read from the WOW6432Node branch where 32-bit installers write; a missing key leaves
            // carma null and the empty default is returned.
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (RegistryKey carma = hklm.OpenSubKey(@"Software\BRIRARIA\CARMA\", false))
                value = ((string)carma?.GetValue("InstallPath")) ?? value;
            // Returns string.Empty when the key or the InstallPath value is absent.
            return value;
        }

        /// <summary>
        /// The service list is searched for one exact, case-sensitive service name.
        /// </summary>
        private static bool InstalledAsService()
        {
            // Mono has no service list (NotImplementedException): then it is not installed as a service.
            try { return ServiceController.GetServices().Any(s => s.ServiceName == "BRIRARIA_Cryptographic_Service"); }
            catch (NotImplementedException) { return false; }
        }

        /// <summary>
        /// This fixed path is the one used by SetLoadAtStartup and ReadLoadAtStartup.
        /// </summary>
        public static string AutoRunRegPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        public static string GetAutoRunRegPath(bool currentUser)
        {
            // Adds WOW6432Node only for a 64-bit OS and a machine-wide key: on 64-bit with
            // currentUser false the result is
            // "SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Run", and with currentUser
            // true it is the path without that segment.
            return "SOFTWARE\\" + (Environment.Is64BitOperatingSystem && !currentUser ? "WOW6432Node\\" : "") + "Microsoft\\Windows\\CurrentVersion\\Run";
        }

        /// <summary>
        /// Static and shared: set by ReadLoadAtStartup and checked by SetLoadAtStartup to skip
        /// registry writes for a user without write access.
        /// </summary>
        public static bool NonElevatedUser = false;

        private bool ReadLoadAtStartup(RegistryKey rootNode)
        {
            // Cleared on every call, so a later successful check removes a flag left over from an
            // earlier failed one.
            ConfigFileParser.NonElevatedUser = false;
            if (!IsService)
            {
                try
                {
                    // The key is opened for writing even though only a value is read, so a user
                    // without write rights is detected here by SecurityException; other
                    // exceptions, such as UnauthorizedAccessException, are not caught and reach
                    // the caller.
                    using (RegistryKey reg = rootNode.OpenSubKey(AutoRunRegPath, true))
                        return (reg != null && reg.GetValue(ConfigFileParser.strRegistryKeyName) != null);
                }
                catch (System.Security.SecurityException)
                {
                    ConfigFileParser.NonElevatedUser = true;
                    return false;
                }
            }
            // When installed as a service, the Run entry is not consulted and autostart is always
            // reported as off.
            return false;
        }
        //--------------------------------------------
        public static List<string> GetModulesList()
        {
            var result = new List<string>();
            // With no install folder the empty list is returned and the disk is not touched.
            if (!string.IsNullOrEmpty(InstallDir))
            {
                var serviceDir = Path.Combine(InstallDir, "Service");

                // Service\modules is preferred; if it is missing, the architecture folder is used
                // without checking that it exists, so Directory.GetFiles throws
                // DirectoryNotFoundException when neither folder is there.
                var modulesDir = Path.Combine(serviceDir, "modules");
                if (!Directory.Exists(modulesDir))
                    modulesDir = Environment.Is64BitOperatingSystem ? Path.Combine(serviceDir, "x64\\modules") : Path.Combine(serviceDir, "x86\\modules");

                // Only file names are kept. The text after the last directory separator is cut off,
                // so "C:\x\mod.dll" gives "mod.dll".
                result = new List<string>(Directory.GetFiles(modulesDir, "*.dll").Select(s => s.Substring(s.LastIndexOf(Path.DirectorySeparatorChar) + 1)));
            }
            return result;
        }

        //--------------------------------------------
        private static string SHA1Hash(string input)
        {

            // SHA-1 gives 20 bytes, and "x2" turns each byte into two lowercase hex digits, so the
            // result always has 40 characters, which is the length AssignAuthPassword takes to
            // mean an existing digest.
            return string.Concat(new SHA1Managed().ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

        }
        public bool WriteTempConfigFile(out string strTempFileName)
        {
            // Trailing backslashes are trimmed before one is added, so "C:\Temp\" gives
            // "C:\Temp\tempCarmaSettings.ini" without a doubled separator.
            strTempFileName = Path.GetTempPath().TrimEnd('\\') + "\\tempCarmaSettings.ini";
            return WriteConfigFile(strTempFileName);
        }
        //--------------------------------------------
        public bool ParseTempConfigFile(string strTempFileName)
        {
            // bIsUserFile is false here, so a missing or empty temp file throws
            // FileNotFoundException to the caller instead of a new file being written.
            return ParseConfigFile(strTempFileName, false);
        }
        //--------------------------------------------
        private void WriteArraySection(StreamWriter configWriter, List<string> toBeWrite, string sectionName)
        {
            // Each list section is a blank line, the bracketed header, another blank line, then
            // rows numbered from zero, such as "0=first" and "1=second"; ReadArraySection removes
            // those numeric prefixes on reading.
            configWriter.WriteLine("");
            configWriter.WriteLine(sectionName);
            configWriter.WriteLine("");
            for (int i = 0; i < toBeWrite.Count; i++)
                configWriter.WriteLine(i + "=" + toBeWrite[i]);
        }
        //--------------------------------------------
        //Записывает в файл конфигурации настройки плагина
        public bool WriteConfigFile(string strFilePath)
        {
            StreamWriter configWriter = null;
            try
            {
                // Opens for overwrite in UTF-16 (Encoding.Unicode); ParseConfigFile reads with the
                // same encoding, so both must change together.
                configWriter = new StreamWriter(strFilePath, false, Encoding.Unicode);
                // With AutoFlush each line reaches the file as it is written, so a failure partway
                // through leaves the rows written so far on disk.
                configWriter.AutoFlush = true;
                // This header contains '#', so the reader treats it as a comment and drops it.
                configWriter.WriteLine("###BrirariaCryptoSvc config file generated by configuration utility###");
                configWriter.WriteLine("");

                configWriter.WriteLine("[Service settings]");
                configWriter.WriteLine("");
                // The rows are matched by key name, not by position, when read back, so their
                // order here can change freely; values are written raw, and on reading a '#'
                // starts a comment, every ';' is removed and '[' or ']' splits sections, so a
                // value containing these characters does not come back unchanged.
                configWriter.WriteLine("LogMode=" + Convert.ToString(ConfigFileParser.uiLogMode));
                configWriter.WriteLine("LogFile=" + ConfigFileParser.strLogFileName);
                configWriter.WriteLine("ShowTrayIcon=" + Convert.ToString(ConfigFileParser.uiShowTrayIcon));
                configWriter.WriteLine("IgnoreUnknownRevocationStatus=" + Convert.ToString(ConfigFileParser.uiIgnoreUnknownRevocationStatus));
                configWriter.WriteLine("CheckSignCertExpired=" + Convert.ToString(ConfigFileParser.uiCheckSignCertExpired));
                configWriter.WriteLine("FullCheckSignCert=" + Convert.ToString(ConfigFileParser.uiFullCheckSignCert));
                configWriter.WriteLine("AllowRemoteServerStoragesAccess=" + Convert.ToString(ConfigFileParser.uiAllowRemoteServerStoragesAccess));
                configWriter.WriteLine("AllowRemotePrivateKeyAccess=" + Convert.ToString(ConfigFileParser.uiAllowRemotePrivateKeyAccess));
                configWriter.WriteLine("ForceCRLDownload=" + Convert.ToString(ConfigFileParser.uiForceCRLDownload));
                configWriter.WriteLine("UseOnlyCustomCDPs=" + Convert.ToString(ConfigFileParser.uiUseOnlyCustomCDPs));
                configWriter.WriteLine("AllowServicePrivateKeyAccess=" + Convert.ToString(ConfigFileParser.uiAllowServicePrivateKeyAccess));
                configWriter.WriteLine("CheckOCSP=" + Convert.ToString(ConfigFileParser.uiCheckOCSP));
                configWriter.WriteLine("OCSPFileName=" + ConfigFileParser.strOCSPFileName);
                configWriter.WriteLine("GeneralTimeout=" + Convert.ToString(ConfigFileParser.uiGeneralTimeout));
                configWriter.WriteLine("CRLTimeout=" + Convert.ToString(ConfigFileParser.uiCRLTimeout));
                configWriter.WriteLine("OCSPTimeout=" + Convert.ToString(ConfigFileParser.uiOCSPTimeout));
                configWriter.WriteLine("TSPTimeout=" + Convert.ToString(ConfigFileParser.uiTSPTimeout));
                configWriter.WriteLine("UnloadPFXAfterUsage=" + Convert.ToString(ConfigFileParser.uiUnloadPFXAfterUsage));
                // The enum is written as its integer value, which ParseConfigFile accepts only in
                // 0..3.
                configWriter.WriteLine("ProxyType=" + Convert.ToInt32(proxyType).ToString());
                configWriter.WriteLine("ProxyLogin=" + ConfigFileParser.strProxyLogin);
                configWriter.WriteLine("ProxyPassword=" + ConfigFileParser.strProxyPassword);
                configWriter.WriteLine("ProxyAddress=" + ConfigFileParser.strProxyAddress);
                configWriter.WriteLine("ProxyPort=" + ConfigFileParser.uiProxyPort.ToString());
                configWriter.WriteLine("EnableHttp=" + Convert.ToString(ConfigFileParser.uiEnableHttp));
                configWriter.WriteLine("EnableHttps=" + Convert.ToString(ConfigFileParser.uiEnableHttps));
                configWriter.WriteLine("EnableDedicatedHttpPort=" + Convert.ToString(ConfigFileParser.uiEnableDedicatedHttpPort));
                configWriter.WriteLine("EnableDedicatedHttpsPort=" + Convert.ToString(ConfigFileParser.uiEnableDedicatedHttpsPort));
                configWriter.WriteLine("HttpPort=" + Convert.ToString(ConfigFileParser.uiHttpPort));
                configWriter.WriteLine("HttpsPort=" + Convert.ToString(ConfigFileParser.uiHttpsPort));
                configWriter.WriteLine("EnableAuth=" + Convert.ToString(ConfigFileParser.uiEnableAuth));
                configWriter.WriteLine("AuthUsername=" + ConfigFileParser.strAuthUsername);
                // The password is written in the form stored in memory, normally the hex digest
                // from AssignAuthPassword.
                configWriter.WriteLine("AuthPassword=" + ConfigFileParser.strAuthPassword);
                configWriter.WriteLine("EnablePipe=" + Convert.ToString(ConfigFileParser.uiEnablePipe));
                configWriter.WriteLine("PipeName=" + ConfigFileParser.strPipeName);
                configWriter.WriteLine("DefaultModule=" + ConfigFileParser.strDefaultModule);
                configWriter.WriteLine("EnableCertMan=" + Convert.ToString(ConfigFileParser.uiEnableCertMan));
                configWriter.WriteLine("CertManUrl=" + ConfigFileParser.strCertManUrl);
                configWriter.WriteLine("CertInclude=" + Convert.ToString(ConfigFileParser.uiCertInclude));
                configWriter.WriteLine("TSPUrl=" + ConfigFileParser.strTSPUrl);
                /*---------------------------------------------
                 *      [mod_spki settings]
                 * --------------------------------------------*/
                configWriter.WriteLine("");
                // The mod_spki rows go in their own section, which ParseConfigString finds by the
                // exact name "mod_spki settings".
                configWriter.WriteLine("[mod_spki settings]");
                configWriter.WriteLine("");
                configWriter.WriteLine("EncryptionAlg=" + Convert.ToString(ConfigFileParser.uiMod_Spki_EncryptionAlg));
                configWriter.WriteLine("UpdateCrl=" + Convert.ToString(ConfigFileParser.uiMod_Spki_UpdateCrl));
                configWriter.WriteLine("LoadAnyProfile=" + Convert.ToString(ConfigFileParser.uiMod_Spki_LoadAnyProfile));
                configWriter.WriteLine("UseAIACDP=" + Convert.ToString(ConfigFileParser.uiMod_Spki_UseAIACDP));
                configWriter.WriteLine("InitVerifyContext=" + Convert.ToString(ConfigFileParser.uiMod_Spki_InitVerifyContext));
                // The four list sections follow; each header must match the exact name
                // ParseConfigString compares against, or the list is lost on reading.
                WriteArraySection(configWriter, strMod_Spki_UpdateCrlProfileList, "[mod_spki Update Crl Enabled Profiles]");
                /*     Секция Dll extensions     */
                WriteArraySection(configWriter, strExtensionsList, "[Dll extensions]");
                /*		Секция Custom CDP list	   */
                WriteArraySection(configWriter, strCustomCDPList, "[Custom CDP list]");
                /*		Секция Custom error handlers	   */
                WriteArraySection(configWriter, strErrorHandlersList, "[Custom error handlers]");


                // Closing here flushes and releases the file before success is reported.
                configWriter.Close();
                return true;
            }
            catch (Exception exc)
            {
                // Any failure, including a missing folder or denied access, is shown to the user
                // and reported as false instead of being thrown.
                MessageBox.Show("Не удалось создать файл настроек! Сообщение об ошибке:\r\n" + exc.Message);
                if (configWriter != null)
                    configWriter.Close();
                return false;
            }
        }
        //--------------------------------------------
        public bool ParseUserConfigFile()
        {
            //файл конфигурации для пользователя хранится в 
            //\Documents and Settings\UserName\Application Data\CARMA\BrirariaCryptoSvcConfig.ini
            //Далее читает его в свойства объекта.
            string strIniFileDir = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/CARMA";
            string strIniFileName = strIniFileDir + "/BrirariaCryptoSvcConfig.ini";
            //Если отсутствует папка, в которой находился бы файл конфигурации, то создаем его
            if (!Directory.Exists(strIniFileDir))
            {
                Directory.CreateDirectory(strIniFileDir);
                // When the folder is missing, the current in-memory values are written as a new
                // file and returned at once, so the registry autostart state is not read on this
                // path.
                return WriteConfigFile(strIniFileName);
            }

            // Reads the autostart flag from HKEY_CURRENT_USER; this also sets NonElevatedUser,
            // which the SetLoadAtStartup call below depends on.
            bLoadAtStartup = ReadLoadAtStartup(Registry.CurrentUser);

            //иначе, пробуем его прочитать
            if (bLoadAtStartup)
                SetLoadAtStartup(Registry.CurrentUser, true);
            // With bIsUserFile true, a missing or empty user file is replaced by a newly written
            // one rather than reported as an error.
            return ParseConfigFile(strIniFileName, true);
        }
        //--------------------------------------------
        public bool ParseCommonConfigFile()
        {
            //общий файл конфигурации хранится в \Documents and Settings\All Users\Application Data\CARMA\BrirariaCryptoSvcConfig.ini
            //Далее - читает его в свойства объекта.
            string strIniFileDir = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/CARMA";
            // Same file name as the user file, but under the all-users application data folder.
            string strIniFileName = strIniFileDir + "/BrirariaCryptoSvcConfig.ini";

            //Если отсутствует папка, в которой находился бы файл конфигурации, то создаем его
            if (!Directory.Exists(strIniFileDir))
            {
                Directory.CreateDirectory(strIniFileDir);
                // As for the user file, a missing folder leads to writing the current values
                // without reading the registry.
                return WriteConfigFile(strIniFileName);
            }

            // The HKEY_LOCAL_MACHINE autostart flag is read but, unlike the user path, the Run
            // value is not rewritten; ParseConfigFile is called with false, so a missing or empty
            // file throws FileNotFoundException to the caller.
            bLoadAtStartup = ReadLoadAtStartup(Registry.LocalMachine);

            //иначе, пробуем его прочитать
            return ParseConfigFile(strIniFileName, false);
        }
        //--------------------------------------------
        private static void ReadLong(string[] pair, string name, int minVal, int maxVal, ref uint res)
        {
            // The key matches case-insensitively after trimming; Convert.ToUInt32 throws
            // FormatException for text or an empty value and OverflowException for "-1". The value
            // is stored before the range check, so "LogMode=5" leaves 5 in the field and then
            // throws, and the error message gives both bounds unless maxVal is int.MaxValue.
            if (pair[0].Trim().ToUpper() == name.ToUpper())
            {
                res = Convert.ToUInt32(pair[1].TrimStart(new char[] { ' ', '\r', '\n' }));
                if (res < minVal || res > maxVal)
                {
                    if (maxVal == int.MaxValue)
                    {
                        throw new Exception("Параметр " + name + " должен быть больше или равен " + minVal);
                    }
                    throw new Exception("Параметр " + name + " должен находиться в пределах от " + minVal + " до " + maxVal + " (включительно)");
                }
            }
        }
        //--------------------------------------------
        private static void ReadBool(string[] pair, string name, ref uint res)
        {
            // Negative numbers throw, 0 gives 0, and any positive number gives 1, so
            // "ShowTrayIcon=7" is read as enabled; non-numeric text throws FormatException from
            // Convert.ToInt32.
            int nRes;
            if (pair[0].Trim().ToUpper() == name.ToUpper())
            {
                nRes = Convert.ToInt32(pair[1].TrimStart(new char[] { ' ', '\r', '\n' }));
                if (nRes < 0)
                    throw new Exception("Значение параметра " + name + " должно быть больше или равно 0");
                if (nRes == 0)
                    res = 0;
                else if (nRes >= 1)
                    res = 1;
            }
        }
        //--------------------------------------------
        private static void ReadString(string[] pair, string name, ref string res)
        {
            // Only leading spaces are trimmed, so trailing spaces stay in the value; "LogFile="
            // yields an empty string.
            if (pair[0].Trim().ToUpper() == name.ToUpper())
            {
                res = pair[1].TrimStart(new char[] { ' ', '\r', '\n' });
            }
        }
        //--------------------------------------------
        private List<string> ReadArraySection(string sectionData)
        {
            // Rows are separated by '\r' only, since ParseConfigString has already removed every
            // '\n'.
            var result = new List<string>();
            var rows = sectionData.Split(new char[] { '\r' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var row in rows)
            {
                int eq = row.IndexOf('=');
                // Only an all-digit prefix before the first '=' is removed: "3=a.dll" gives
                // "a.dll", while "x=y" and "=z" are kept whole. The numbers themselves are
                // ignored, so the list follows file order, not index order.
                if (eq > 0 && row.Substring(0, eq).All(char.IsDigit))
                    result.Add(row.Substring(eq + 1));
                else
                    result.Add(row);
            }
            return result;
        }

        public bool ParseConfigFile(string strFilePath, bool bIsUserFile)
        {	//Сложный метод, читает общий параметры в настраиваемые свойства объекта.
            StreamReader configReader = null;
            try
            {//Пробуем открыть файл конфигурации
                // A missing file throws FileNotFoundException from this constructor; a missing
                // directory throws DirectoryNotFoundException, which the general catch below
                // handles instead.
                configReader = new StreamReader(strFilePath, Encoding.Unicode);
                if (configReader.EndOfStream)
                {
                    configReader.Close();
                    // An empty file is turned into the same exception as a missing one, so both
                    // take the same recovery path.
                    throw new FileNotFoundException("Файл настроек пуст!");
                }
            }
            catch (FileNotFoundException notFoundExc)
            {
                // For the user file, a missing or empty file is replaced by writing the current
                // values, which also updates the HKEY_CURRENT_USER autostart value; other files
                // rethrow.
                if (bIsUserFile)
                    return WriteUserConfigFile();
                else
                    throw notFoundExc;
            }
            catch (Exception exc)
            {
                // Any other opening error is shown to the user and reported as false, and Clear
                // has not run, so the earlier values stay in place.
                MessageBox.Show("Не удалось открыть файл настроек! Сообщение об ошибке:\r\n" + exc.Message);
                if (configReader != null)
                    configReader.Close();
                return false;
            }

            try
            {
                //Устанавливаем свойства объекта на значения по умолчанию
                Clear();

                // Every line is read and joined into one string, with its comment part removed;
                // Clear has just reset the settings, so only keys present in the file change them.
                string result = configReader.ReadLine();
                //Считываем файл конфигурации до конца
                string resultString = "";
                while (result != null)
                {//и сохраняем его содержимое в resultString
                    // A line without '#' is kept as it is and followed by "\r\n" unless empty, so
                    // blank lines disappear from the joined text.
                    if (result.IndexOfAny(new char[] { '#' }) == -1)
                    {//если данная строка - не комментарий, то сохраняем её целиком 
                        resultString += result;
                        if (result != "")
                            resultString += "\r\n";
                    }
                    else
                    {//иначе, - сохраняем только часть до символа комментария ;
                        // A line with '#' is trimmed and cut at the first '#': "  LogMode=2 #
                        // note" becomes "LogMode=2 " and a line starting with '#' adds nothing.
                        string strTrimStart = result.Trim();

                        //находим индекс символа-комментария в строке //после удаления начальных пробелов
                        int comment = strTrimStart.IndexOf('#');

                        string subResult = strTrimStart.Substring(0, comment);

                        resultString += subResult;
                        if (subResult != "")
                            resultString += "\r\n";
                    }
                    result = configReader.ReadLine();
                }
                // The text is now fully in memory, so the file is closed before the parsing steps
                // that may throw.
                configReader.Close();
                //Здесь мы уже имеем полное содержимое файла конфигурации
                //Теперь раскладываем его по секциям и свойствам
                string mainSettings, extensions, customCDPs, errorsHandlers, mod_spkiSettings, mod_SpkiUpdateCrlProfiles;
                mainSettings = "";
                extensions = "";
                customCDPs = "";
                errorsHandlers = "";
                mod_spkiSettings = "";
                mod_SpkiUpdateCrlProfiles = "";
                // Splits the joined text into the body of each known section; sections not found
                // stay empty and give empty lists or unchanged defaults.
                ParseConfigString(resultString, out mainSettings, out extensions, out customCDPs, out errorsHandlers, out mod_spkiSettings, out mod_SpkiUpdateCrlProfiles);

                /*
                //Сначала пробегаемся по настройкам из секции [Service settings]
                //и считываем их --------------------------------------------
                 */
                string[] pairs = mainSettings.Split(new char[] { '\r' }, StringSplitOptions.RemoveEmptyEntries);
                // Each row of the main section is offered to every reader below, and only the one
                // whose key matches changes its field; unknown keys are ignored, and a key
                // repeated in the file takes its last value.
                foreach (string pair in pairs)
                {
                    // Rows without '=' are skipped. Rows are split at the first '=' only, so a
                    // value containing '=' is read whole.
                    if (pair.IndexOf('=') != -1)
                    {
                        string[] localPair = pair.Split(new char[] { '=' }, 2);
                        if (localPair.Length <= 2)
                        {
                            // An out-of-range or malformed value throws here, which stops reading
                            // the rest of the file at that row.
                            ReadLong(localPair, "LogMode", 0, 3, ref ConfigFileParser.uiLogMode);
                            ReadString(localPair, "LogFile", ref ConfigFileParser.strLogFileName);
                            ReadBool(localPair, "ShowTrayIcon", ref uiShowTrayIcon);
                            ReadBool(localPair, "IgnoreUnknownRevocationStatus", ref uiIgnoreUnknownRevocationStatus);
                            ReadBool(localPair, "CheckSignCertExpired", ref uiCheckSignCertExpired);
                            ReadBool(localPair, "FullCheckSignCert", ref uiFullCheckSignCert);
                            ReadBool(localPair, "AllowRemoteServerStoragesAccess", ref uiAllowRemoteServerStoragesAccess);
                            ReadBool(localPair, "AllowRemotePrivateKeyAccess", ref uiAllowRemotePrivateKeyAccess);
                            ReadBool(localPair, "ForceCRLDownload", ref uiForceCRLDownload);
                            ReadBool(localPair, "UseOnlyCustomCDPs", ref uiUseOnlyCustomCDPs);
                            ReadBool(localPair, "AllowServicePrivateKeyAccess", ref uiAllowServicePrivateKeyAccess);
                            ReadBool(localPair, "EnableHttp", ref uiEnableHttp);
                            ReadBool(localPair, "EnableHttps", ref uiEnableHttps);
                            ReadBool(localPair, "EnableDedicatedHttpPort", ref uiEnableDedicatedHttpPort);
                            ReadBool(localPair, "EnableDedicatedHttpsPort", ref uiEnableDedicatedHttpsPort);
                            // Both ports accept 0..65535; a larger number throws and fails the
                            // parse.
                            ReadLong(localPair, "HttpPort", 0, 65535, ref uiHttpPort);
                            ReadLong(localPair, "HttpsPort", 0, 65535, ref uiHttpsPort);
                            ReadBool(localPair, "EnableAuth", ref uiEnableAuth);
                            ReadString(localPair, "AuthUsername", ref strAuthUsername);
                            ReadString(localPair, "AuthPassword", ref strAuthPassword);
                            ReadBool(localPair, "EnablePipe", ref uiEnablePipe);
                            ReadString(localPair, "PipeName", ref strPipeName);
                            ReadBool(localPair, "CheckOCSP", ref uiCheckOCSP);
                            ReadString(localPair, "OCSPFileName", ref strOCSPFileName);
                            ReadString(localPair, "LogFile", ref strLogFileName);

                            //proxy
                            ReadString(localPair, "ProxyLogin", ref ConfigFileParser.strProxyLogin);
                            ReadString(localPair, "ProxyPassword", ref ConfigFileParser.strProxyPassword);
                            ReadString(localPair, "ProxyAddress", ref ConfigFileParser.strProxyAddress);
                            // The proxy port must be 1..65535, narrower than the HTTP ports, so a
                            // stored 0 fails the parse.
                            ReadLong(localPair, "ProxyPort", 1, 65535, ref ConfigFileParser.uiProxyPort);

                            // ProxyType is reset per row and assigned only when it is non-zero. A
                            // stored value of 0 keeps ProxyTypeNone, which Clear() has set.
                            uint proxyTypeValue = 0;
                            ReadLong(localPair, "ProxyType", 0, 3, ref proxyTypeValue);
                            if (proxyTypeValue != 0)
                                this.proxyType = (ProxyType)proxyTypeValue;

                            // Timeouts accept 0..int.MaxValue; the check compares the unsigned
                            // value with the int bounds, so 2147483648 is already rejected.
                            ReadLong(localPair, "OCSPTimeout", 0, int.MaxValue, ref uiOCSPTimeout);
                            ReadLong(localPair, "TSPTimeout", 0, int.MaxValue, ref uiTSPTimeout);
                            ReadLong(localPair, "GeneralTimeout", 0, int.MaxValue, ref uiGeneralTimeout);
                            ReadLong(localPair, "CRLTimeout", 0, int.MaxValue, ref uiCRLTimeout);
                            ReadBool(localPair, "UnloadPFXAfterUsage", ref uiUnloadPFXAfterUsage);
                            ReadString(localPair, "DefaultModule", ref strDefaultModule);

                            ReadBool(localPair, "EnableCertMan", ref uiEnableCertMan);
                            ReadString(localPair, "CertManUrl", ref strCertManUrl);

                            // CertInclude accepts only 0, 1 or 2.
                            ReadLong(localPair, "CertInclude", 0, 2, ref uiCertInclude);
                            ReadString(localPair, "TSPUrl", ref strTSPUrl);
                        }
                    }
                }
                /*
                 * Списки инициализируем уже непосредственно в поля объекта
                 */
                strExtensionsList = ReadArraySection(extensions);
                // The lists are rebuilt as new objects from their section bodies; a missing
                // section gives an empty list.
                strCustomCDPList = ReadArraySection(customCDPs);
                strErrorHandlersList = ReadArraySection(errorsHandlers);
                /*
                 *  mod_Spki settings section
                 */
                pairs = mod_spkiSettings.Split(new char[] { '\r' }, StringSplitOptions.RemoveEmptyEntries);
                // The mod_spki rows are read the same way as the main section, each row offered to
                // every reader.
                foreach (string pair in pairs)
                {
                    if (pair.IndexOf('=') != -1)
                    {
                        // This split has no limit, so a row with a second '=' has more than two
                        // parts and is skipped without an error.
                        string[] localPair = pair.Split(new char[] { '=' });
                        if (localPair.Length <= 2)
                        {
                            // EncryptionAlg must be 0..4; other numbers throw and fail the parse.
                            ReadLong(localPair, "EncryptionAlg", 0, 4, ref ConfigFileParser.uiMod_Spki_EncryptionAlg);
                            ReadBool(localPair, "UpdateCrl", ref ConfigFileParser.uiMod_Spki_UpdateCrl);
                            ReadBool(localPair, "LoadAnyProfile", ref ConfigFileParser.uiMod_Spki_LoadAnyProfile);
                            ReadBool(localPair, "UseAIACDP", ref ConfigFileParser.uiMod_Spki_UseAIACDP);
                            ReadBool(localPair, "InitVerifyContext", ref ConfigFileParser.uiMod_Spki_InitVerifyContext);
                        }
                    }
                }
                // Read last, so an exception earlier leaves this list empty from Clear.
                strMod_Spki_UpdateCrlProfileList = ReadArraySection(mod_SpkiUpdateCrlProfiles);
            }
            catch (Exception exc)
            {
                // A malformed value stops the parse: settings read before the failing row keep
                // their new values, the rest stay at Clear defaults, and the method reports false.
                MessageBox.Show("Не удалось прочитать файл настроек! Сообщение об ошибке: " + exc.Message);
                configReader.Close();
                return false;
            }
            // Reached only when every section has been read without an exception.
            configReader.Close();
            return true;
        }
        //--------------------------------------------
        private void ParseConfigString(string strConfigString, out string strOutMainSettings, out string strOutExtensionsList,
            out string strOutCustomCDPList, out string strOutErrorHandlersList, out string strMod_SpkiSettings, out string strMod_SpkiUpdateCrlProfiles)
        {
            // Each section body starts empty, so a missing section gives an empty string rather
            // than null.
            strOutMainSettings = "";
            strOutExtensionsList = "";
            strOutCustomCDPList = "";
            strOutErrorHandlersList = "";
            strMod_SpkiSettings = "";
            strMod_SpkiUpdateCrlProfiles = "";
            // Every ';' and '\n' is removed from the whole text, so "a;b" in a value becomes "ab"
            // and rows are left separated by '\r' alone; Trim drops leading and trailing '\r'.
            string tmp = strConfigString.Replace(";", "").Replace("\n", "").Trim();
            // Splitting on both brackets turns "[Service settings]\rLogMode=1\r[Dll
            // extensions]\r0=x" into the tokens "Service settings", "\rLogMode=1\r", "Dll
            // extensions" and "\r0=x": a section name followed by its body.
            string[] sections = tmp.Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < sections.Length; i++)
            {
                // The guard skips a section name that is the last token, for example a header at
                // the end of the file with no rows after it; that section keeps its empty default.
                if (i + 1 < sections.Length)
                {
                    // Names are compared exactly and case-sensitively, so "[service settings]" is
                    // not recognised; body tokens start with '\r' and so never match a name, and a
                    // section that appears twice keeps the body of its last occurrence.
                    if (sections[i].Equals("Service settings"))
                        strOutMainSettings = sections[i + 1];
                    if (sections[i].Equals("Dll extensions"))
                        strOutExtensionsList = sections[i + 1];
                    if (sections[i].Equals("Custom CDP list"))
                        strOutCustomCDPList = sections[i + 1];
                    if (sections[i].Equals("Custom error handlers"))
                        strOutErrorHandlersList = sections[i + 1];
                    if (sections[i].Equals("mod_spki settings"))
                        strMod_SpkiSettings = sections[i + 1];
                    if (sections[i].Equals("mod_spki Update Crl Enabled Profiles"))
                        strMod_SpkiUpdateCrlProfiles = sections[i + 1];
                }
            }
        }
    }
}
