/*
 * Keeps the program's settings in one object and persists them as a small XML file,
 * ObreTorSettings.dat, in the roaming application-data folder under CARMA\Context menu handler
 * settings. The constructor first resets every value with ClearConfiguration.
 * ReadCurrentConfiguration then overlays whatever attributes the file holds; when the folder, the
 * file or its content is missing, it writes a fresh file from the current values instead. When the
 * loaded profile folder is empty, the constructor fills in a default folder and default store
 * lists and saves again. SaveCurrentConfiguration rewrites the whole file, and the two init-string
 * properties turn the loaded values into a semicolon-terminated KEY="value" string for the crypto
 * libraries.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections.Generic;

namespace ObreTor
{
    // структура хранения конфигурации
    public class ApplicationConfiguration
    {
        /// <summary>
        /// Stored in the file as its integer value (LogOff 0, LogErrors 1, LogAll 2), so reordering
        /// the members changes the meaning of existing files.
        /// </summary>
        public enum LogModes
        {
            /// <summary>
            /// GetInitString adds log settings only for LogErrors and LogAll; LogOff contributes
            /// nothing to the string.
            /// </summary>
            LogOff, LogErrors, LogAll
        };

        /// <summary>
        /// Also saved as an integer (SaveToProfile 0, UseSrcFileFolder 1); reading casts any
        /// integer back without a range check, so an out-of-range number yields a value that
        /// matches neither member.
        /// </summary>
        public enum ResultFolderModes
        {
            SaveToProfile, UseSrcFileFolder
        };

        /// <summary>
        /// хранит папку с профилями подписи, шифрования и расшифрования 
        /// </summary>
        public string ProfileFolder { get; set; }
       
        /// <summary>
        /// Путь к файлу со служебным хранилищем
        /// </summary>
        public string ServiceFilePath { get; set; }

        /// <summary>
        /// хранит режим журналирования
        /// </summary>
        public LogModes LogMode { get; set; }

        /// <summary>
        /// Режим вывода файлов результата 
        /// </summary>
        public ResultFolderModes ResultFolderMode { get; set; }

        /// <summary>
        /// хранит путь к файлу, в который будут записываться действия CryptoAx
        /// </summary>
        public string CryptoAxLogFilePath { get; set; }
       
        /// <summary>
        /// хранит путь к файлу, в который будут записываться действия EosPKI
        /// </summary>
        public string PKILogFilePath { get; set; }

        /// <summary>
        /// хранит режим работы библиотеки. если true - библиотека работает в режиме клиента
        /// </summary>
        public bool EnableRemoteMode { get; set; }
        
        /// <summary>
        /// хранит адрес сервера для работы с библиотекой
        /// </summary>
        public string RemoteServerAddress { get; set; }
        
        /// Хранит адрес сервера временных меток.
        public string TimeStampServerAddress { get; set; }
        
        /// <summary>
        /// хранит режим разрешения настраиваемой строки инициализации 
        /// </summary>
        public bool EnableCustomInitString { get; set; }
        
        /// <summary>
        /// хранит режим разрешения работы со своим собственным OCSP-сервером 
        /// </summary>
        public bool EnableCustomOCSPAddress { get; set; }

        /// <summary>
        /// строка инициализации для библиотеки CryptoAx в случае, если EnableCustomInitString = true
        /// </summary>
        public string CustomInitString { get; set; }
        
        /// <summary>
        /// адрес OCSP-сервера в случае, если EnableCustomOCSPAddress = true
        /// </summary>
        public string CustomOCSPAddress { get; set; }
       
        /// <summary>
        /// хранит индекс профиля, используемого по умолчанию для подписи
        /// </summary>    
        public int DefaultSignProfile { get; set; }
        
        /// <summary>
        /// хранит индекс профиля, используемого по умолчанию для шифрования
        /// </summary>
        public int DefaultEncryptProfile { get; set; }
        
        /// <summary>
        /// хранит индекс профиля, используемого по умолчанию для расшифрования
        /// </summary>
        public int DefaultDecryptProfile { get; set; }

        /// <summary>
        /// список адресов хранилищ для главного окна приложения
        /// </summary>
        public List<string> UserStoreAddressList;

        /// <summary>
        /// список адресов хранилищ для окна выбора сертификата подписи
        /// </summary>
        public List<string> VerifyStoreAddressList;

        /// <summary>
        /// список адресов хранилищ для окна выбора сертификата шифрования
        /// </summary>
        public List<string> EncryptStoreAddressList;

        /// <summary>
        /// обнуляет все параметры конфигурации
        /// </summary>
        private void ClearConfiguration()
        {
            // Empty rather than null: the constructor treats an empty profile folder as the signal
            // to apply its first-run defaults.
            ProfileFolder = "";
            ServiceFilePath = "";
            LogMode = LogModes.LogOff;
            // The cleared state picks UseSrcFileFolder, value 1, not the first member of the enum.
            ResultFolderMode = ResultFolderModes.UseSrcFileFolder;
            CryptoAxLogFilePath = "";
            PKILogFilePath = "";
            EnableRemoteMode = false;
            RemoteServerAddress = "";
            TimeStampServerAddress = "";
            EnableCustomInitString = false;
            EnableCustomOCSPAddress = false;
            CustomInitString = "";
            CustomOCSPAddress = "";
            // Built over the just-cleared, empty ProfileFolder, so the default indexes derive from
            // whatever GetLastProfileIndex reports for that empty path.
            ProfileConfiguration ProfileConfig = new ProfileConfiguration(ProfileFolder);
            // With L from GetLastProfileIndex and S the integer of Program.OperationType.Sign,
            // sign gets L+1+S, encrypt L+2+S and decrypt L+3+S, so the three defaults are
            // consecutive.
            DefaultSignProfile = ProfileConfig.GetLastProfileIndex() + 1 + (int)Program.OperationType.Sign;
            DefaultEncryptProfile = DefaultSignProfile + 1;
            DefaultDecryptProfile = DefaultSignProfile + 2;
            // Fresh empty lists replace any earlier ones, so a reset also discards addresses
            // already read from the file; capacity 0 only means nothing is preallocated.
            UserStoreAddressList = new List<string>(0);
            VerifyStoreAddressList = new List<string>(0);
            EncryptStoreAddressList = new List<string>(0);
        }

        /// <summary>
        /// инициализация переменной в конструкторе
        /// </summary>
        public ApplicationConfiguration()
        {
            // Reset comes first so that any attribute absent from the file keeps its cleared
            // default, since ReadCurrentConfiguration only assigns what it finds.
            ClearConfiguration();
             try
             {
                 // A false result (the read threw, or the initial write failed) skips the
                 // first-run defaults below, so ProfileFolder and all three store lists stay
                 // empty.
                 if (ReadCurrentConfiguration())
                 {
                     // An empty profile folder marks a first run or a file written from cleared
                     // values. On a first run ReadCurrentConfiguration has already written such a
                     // file, so this branch saves a second time with the defaults.
                     if (String.Compare(ProfileFolder, "") == 0)
                     {
                         // задаем папку с профилями по умолчанию
                         string DefaultProfileFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\CARMA\\Profiles";
                         // The profile folder lives under the user's Documents
                         // (SpecialFolder.Personal), apart from the settings file in roaming
                         // application data; CreateDirectory also creates missing parent folders.
                         if (!Directory.Exists(DefaultProfileFolder))
                         {
                             Directory.CreateDirectory(DefaultProfileFolder);
                         }
                         // Assigned before the lists are filled and the file is saved. If that
                         // save fails, ClearConfiguration undoes this and ProfileFolder returns to
                         // empty, after SaveCurrentConfiguration has shown its own message.
                         ProfileFolder = DefaultProfileFolder;

                         // Задаем коллекции адресов хранилищ по умолчанию
                         if (UserStoreAddressList.Count == 0)
                         {
                             // Each list gets the default address only when it is empty, so
                             // addresses read from the file are kept even when the profile folder
                             // was blank.
                             UserStoreAddressList.Add("sscu:My");
                         }

                         if (VerifyStoreAddressList.Count == 0)
                         {
                             VerifyStoreAddressList.Add("sscu:My");
                         }
                         
                         if (EncryptStoreAddressList.Count == 0)
                         {
                             EncryptStoreAddressList.Add("sscu:My");
                         }


                         // записываем новый файл конфигурации
                         if (!this.SaveCurrentConfiguration())
                         {
                             // если конфигурация сохранена неверно, то обнуляем все параметры
                             ClearConfiguration();
                         }
                     }
                 }
             }
             catch
             {
                 // Any exception escaping the read or first-run steps, such as a failed
                 // CreateDirectory, resets all values instead of failing construction, and no
                 // message is shown for it here.
                 ClearConfiguration();
             }
        }

        /// <summary>
        /// Очищает настройки конфигурации
        /// </summary>
        public void DeleteConfiguration()
        {
            // Deletes only the file on disk; the values held by this object stay as they are, and
            // a later SaveCurrentConfiguration writes them back.
            try
            {
                // Получим папку для хранения файла конфигурации
                string SettingsFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                SettingsFolder += "\\CARMA\\Context menu handler settings";

                // A missing folder or file is not an error: the method then does nothing.
                if (Directory.Exists(SettingsFolder) == true)
                {
                    if (File.Exists(SettingsFolder + "\\ObreTorSettings.dat"))
                    {
                        File.Delete(SettingsFolder + "\\ObreTorSettings.dat");
                    }
                }
            }
            catch (Exception exDeleteSettingsFile)
            {
                // Failure is reported to the user only; callers get no result and cannot tell
                // success from failure.
                MessageBoxEx.Show("Не удалось удалить файл настроек!\r\nСообщение об ошибке: " + exDeleteSettingsFile.Message + ".", "Ошибка удаления файла настроек");
                return;
            }
        }

        /// <summary>
        /// метод записи новой конфигурации приложения в файл 
        /// </summary>
        public bool SaveCurrentConfiguration()
        {
            // Returns true only when the whole document was written; any exception shows a message
            // and returns false, which the constructor uses to fall back to cleared values.
            try
            {
                // Получим папку для хранения файла конфигурации
                string SettingsFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                SettingsFolder += "\\CARMA\\Context menu handler settings";

                // Creates the settings folder on demand, which is how the first call from
                // ReadCurrentConfiguration sets up a missing folder.
                if (Directory.Exists(SettingsFolder) == false)
                {
                    Directory.CreateDirectory(SettingsFolder);
                }
                
                // Сохраним все пользовательские настройки
                if (File.Exists(SettingsFolder + "\\ObreTorSettings.dat"))
                {
                    File.Delete(SettingsFolder + "\\ObreTorSettings.dat");
                }

                // Written as UTF-8 text; the XmlWriter created over this writer sends all of its
                // output through it.
                StreamWriter ConfigFile = new StreamWriter(SettingsFolder + "\\ObreTorSettings.dat", false, Encoding.UTF8);

                using (XmlWriter writer = XmlWriter.Create(ConfigFile, new XmlWriterSettings { CloseOutput = true }))
                {
                    // Layout: one root element whose attributes hold the scalar settings, followed
                    // by three child elements holding the store lists. ReadCurrentConfiguration
                    // depends on this order and on each list being a separate child element.
                    writer.WriteStartElement("carma_context_menu_handler_settings");
                    // Enums and booleans are written as integers, for example LogAll as "2" and
                    // EnableRemoteMode true as "1"; the booleans read back through
                    // ReadContentAsBoolean, which accepts "1" and "0" as XML Schema booleans.
                    writer.WriteAttributeString("log_mode", Convert.ToInt32(LogMode).ToString());
                    writer.WriteAttributeString("profile_folder", ProfileFolder);
                    writer.WriteAttributeString("service_file_path", ServiceFilePath);
                    writer.WriteAttributeString("cryptoax_log_file_path", CryptoAxLogFilePath);
                    writer.WriteAttributeString("pki_log_file_path", PKILogFilePath);
                    writer.WriteAttributeString("enable_remote_mode", Convert.ToInt32(EnableRemoteMode).ToString());
                    writer.WriteAttributeString("remote_server_address", RemoteServerAddress);
                    writer.WriteAttributeString("timestamp_server_address", TimeStampServerAddress);
                    writer.WriteAttributeString("result_folder_mode", Convert.ToInt32(ResultFolderMode).ToString());
                    writer.WriteAttributeString("enable_custom_initstring", Convert.ToInt32(EnableCustomInitString).ToString());
                    writer.WriteAttributeString("custom_init_string", CustomInitString);
                    writer.WriteAttributeString("enable_custom_ocsp", Convert.ToInt32(EnableCustomOCSPAddress).ToString());
                    writer.WriteAttributeString("custom_ocsp_address", CustomOCSPAddress);
                    // Profile indexes go out as decimal text and are read back with
                    // ReadContentAsInt; non-numeric text there makes the whole read fail.
                    writer.WriteAttributeString("default_sign_profile", DefaultSignProfile.ToString());
                    writer.WriteAttributeString("default_encrypt_profile", DefaultEncryptProfile.ToString());
                    writer.WriteAttributeString("default_decrypt_profile", DefaultDecryptProfile.ToString());

                    writer.WriteStartElement("user_cert_store_address");
                    // Each address becomes an attribute named by its position, so a list of two
                    // gives store0 and store1. Duplicate addresses are kept under their own names,
                    // and an empty list gives an element with no attributes.
                    for (int CurItem = 0; CurItem < UserStoreAddressList.Count; CurItem++)
                    {
                        writer.WriteAttributeString("store" + CurItem.ToString(), UserStoreAddressList[CurItem]);
                    }
                    writer.WriteEndElement();

                    writer.WriteStartElement("verify_cert_store_address");
                    for (int CurItem = 0; CurItem < VerifyStoreAddressList.Count; CurItem++)
                    {
                        writer.WriteAttributeString("store" + CurItem.ToString(), VerifyStoreAddressList[CurItem]);
                    }
                    writer.WriteEndElement();
                    
                    writer.WriteStartElement("encryption_recepients_cert_store_address");
                    for (int CurItem = 0; CurItem < EncryptStoreAddressList.Count; CurItem++)
                    {
                        writer.WriteAttributeString("store" + CurItem.ToString(), EncryptStoreAddressList[CurItem]);
                    }
                    writer.WriteEndElement();


                    // Closes the root. The reader stops at the first end-element node it meets,
                    // which is this one, because the list elements have only attributes and are
                    // written as empty elements with a short end tag.
                    writer.WriteEndElement();
                }

                // The XmlWriter closes the StreamWriter (CloseOutput), also when writing throws;
                // this Close is then a no-op.
                ConfigFile.Close();
            }
            catch (Exception exSaveSettingsFile)
            {
                MessageBoxEx.Show("Не удалось записать новые настройки!\r\nСообщение об ошибке: " + exSaveSettingsFile.Message + ".", "Ошибка записи файла настроек");
                return false;
            }

            return true;
        }

        /// <summary>
        /// метод для чтения файла конфигурации
        /// </summary>
        private bool ReadCurrentConfiguration()
        {
            // Returns true when settings were read or a new file was written, and false when
            // reading threw or that write failed.
            try
            {
                // Получим папку для хранения файла конфигурации
                string SettingsFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                SettingsFolder += "\\CARMA\\Context menu handler settings";

                // Если папки с конфигурацией не существует - создаем её
                if (Directory.Exists(SettingsFolder) == true)
                {
                    // A missing folder or file is handled by writing the current values, freshly
                    // cleared at construction, and returning the save result; nothing is read in
                    // that case.
                    if (File.Exists(SettingsFolder + "\\ObreTorSettings.dat") == false)
                    {
                        return this.SaveCurrentConfiguration();
                    }
                }
                else
                {
                    return this.SaveCurrentConfiguration();
                }

                // Opened for read and write while letting others only read, so opening fails if
                // the file is held open for writing elsewhere; such errors go to the catch below.
                Stream ipStreamFileSettings = new FileStream(SettingsFolder + "\\ObreTorSettings.dat",
                                                             FileMode.Open, FileAccess.ReadWrite, FileShare.Read);

                // A zero-length file is treated like a missing one and overwritten with the
                // current values.
                if (ipStreamFileSettings.Length == 0)
                {
                    ipStreamFileSettings.Close();
                    return this.SaveCurrentConfiguration();
                }

                // Считаем каждый элемент и присвоим его соответствующей переменной.
                using (XmlTextReader reader = new XmlTextReader(ipStreamFileSettings))
                {
                    // With a null resolver the reader does not fetch external resources, such as a
                    // DTD, that the file refers to.
                    reader.XmlResolver = null;

                    while (reader.Read())
                    {
                        // Reading stops at the first end tag, which in a file written by
                        // SaveCurrentConfiguration is the root's closing tag; nothing after it is
                        // looked at.
                        if (reader.NodeType == XmlNodeType.EndElement)
                        {
                            break;
                        }

                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            // The && order matters: MoveToFirstAttribute runs only for the root,
                            // so for the list elements reader.Name still holds the element name
                            // checked below. A root without attributes is passed over.
                            if (reader.Name == "carma_context_menu_handler_settings"
                                && reader.MoveToFirstAttribute())
                            {
                                do
                                {
                                    // Attributes are matched by name in any order and unknown
                                    // names are ignored; a value that fails to parse as an int or
                                    // boolean throws into the catch below, which discards
                                    // everything read so far.
                                    switch (reader.Name)
                                    {
                                        case "log_mode":
                                            // The cast accepts any integer, so a value such as 7
                                            // is stored as a LogModes value with no named member,
                                            // and GetInitString adds no log settings for it.
                                            LogMode = (LogModes)reader.ReadContentAsInt();
                                            break;

                                        case "result_folder_mode":
                                            ResultFolderMode = (ResultFolderModes)reader.ReadContentAsInt();
                                            break;

                                        case "profile_folder":
                                            ProfileFolder = reader.ReadContentAsString();
                                            break;

                                        case "service_file_path":
                                            ServiceFilePath = reader.ReadContentAsString();
                                            break;

                                        case "cryptoax_log_file_path":
                                            CryptoAxLogFilePath = reader.ReadContentAsString();
                                            break;

                                        case "pki_log_file_path":
                                            PKILogFilePath = reader.ReadContentAsString();
                                            break;

                                        case "enable_remote_mode":
                                            // Parsed as an XML Schema boolean, so "1", "0", "true"
                                            // and "false" are all accepted;
                                            // SaveCurrentConfiguration writes the numeric forms.
                                            EnableRemoteMode = reader.ReadContentAsBoolean();
                                            break;

                                        case "remote_server_address":
                                            RemoteServerAddress = reader.ReadContentAsString();
                                            break;

                                        case "timestamp_server_address":
                                            TimeStampServerAddress = reader.ReadContentAsString();
                                            break;

                                        // Root attributes with the list names, which
                                        // SaveCurrentConfiguration never writes, replace a list
                                        // with a single address; a later child element of the same
                                        // name replaces it again.
                                        case "user_cert_store_address":
                                            UserStoreAddressList.Clear();
                                            UserStoreAddressList.Add(reader.ReadContentAsString());
                                            break;

                                        case "verify_cert_store_address":
                                            VerifyStoreAddressList.Clear();
                                            VerifyStoreAddressList.Add(reader.ReadContentAsString());
                                            break;
                                        
                                        case "encryption_recepients_cert_store_address":
                                            EncryptStoreAddressList.Clear();
                                            EncryptStoreAddressList.Add(reader.ReadContentAsString());
                                            break;

                                        case "enable_custom_initstring":
                                            EnableCustomInitString = reader.ReadContentAsBoolean();
                                            break;

                                        case "custom_init_string":
                                            CustomInitString = reader.ReadContentAsString();
                                            break;

                                        case "enable_custom_ocsp":
                                            EnableCustomOCSPAddress = reader.ReadContentAsBoolean();
                                            break;

                                        case "custom_ocsp_address":
                                            CustomOCSPAddress = reader.ReadContentAsString();
                                            break;

                                        case "default_sign_profile":
                                            DefaultSignProfile = reader.ReadContentAsInt();
                                            break;

                                        case "default_encrypt_profile":
                                            DefaultEncryptProfile = reader.ReadContentAsInt();
                                            break;

                                        case "default_decrypt_profile":
                                            DefaultDecryptProfile = reader.ReadContentAsInt();
                                            break;
                                    }
                                }
                                while (reader.MoveToNextAttribute());
                            }

                            // After the root's attribute loop the reader sits on the root's last
                            // attribute. In a file written by SaveCurrentConfiguration that is
                            // default_decrypt_profile, so the root never enters these list
                            // branches.
                            if (reader.Name == "user_cert_store_address")
                            {
                                // The list is cleared and refilled from every attribute in
                                // document order, whatever the attribute names are; an element
                                // without attributes leaves it empty. Example: store0="A"
                                // store1="B" gives the list [A, B].
                                UserStoreAddressList.Clear();

                                if (reader.MoveToFirstAttribute())
                                {
                                    do
                                    {
                                        UserStoreAddressList.Add(reader.ReadContentAsString());

                                    }
                                    while (reader.MoveToNextAttribute());
                                }
                            }

                            // Same clear-and-refill rule as the user list, so the stored order of
                            // addresses is kept.
                            if (reader.Name == "verify_cert_store_address")
                            {
                                VerifyStoreAddressList.Clear();

                                if (reader.MoveToFirstAttribute())
                                {
                                    do
                                    {
                                        VerifyStoreAddressList.Add(reader.ReadContentAsString());

                                    }
                                    while (reader.MoveToNextAttribute());
                                }
                            }

                            
                            // Same rule again; this element name must match the spelling
                            // SaveCurrentConfiguration writes, or the list keeps its earlier
                            // contents.
                            if (reader.Name == "encryption_recepients_cert_store_address")
                            {
                                EncryptStoreAddressList.Clear();

                                if (reader.MoveToFirstAttribute())
                                {
                                    do
                                    {
                                        EncryptStoreAddressList.Add(reader.ReadContentAsString());

                                    }
                                    while (reader.MoveToNextAttribute());
                                }
                            }
                        }
                    }
                }

                ipStreamFileSettings.Close();
            }
            catch (Exception exReadSettings)
            {
                // On any read error the partly applied values are wiped before the message is
                // shown, so no mix of file values and defaults is left behind.
                ClearConfiguration();
                MessageBoxEx.Show("Произошла ошибка чтения файла настроек приложения.\r\n" +
                                "Сообщение об ошибке: " + exReadSettings.Message +
                                ". Будут использованы параметры по умолчанию",
                                "Ошибка чтения файла настроек");
                // Returning false makes the constructor skip its first-run defaults; the
                // unreadable file stays on disk until something saves over it.
                return false;
            }

            return true;
        }

        /// <summary>
        /// метод для получения строки инициализации на основе уже считанных значения из конфигурационного файла
        /// </summary>
        private string GetInitString()
        {
            // Builds semicolon-terminated KEY="value" pairs in a fixed order: log, server,
            // time-stamp URL, OCSP URL, then the custom string. Example: LogErrors with log path
            // a.log and remote mode on with server srv gives
            // LOGMODE="ERRORS";LOGFILE="a.log";SERVER="srv";.
            string ResultInitString = "";

            // LogOff adds nothing; both other modes use CryptoAxLogFilePath, and PKILogFilePath
            // does not enter the string.
            switch (LogMode)
            {
                case LogModes.LogErrors: // журналирование только ошибок
                    {
                        ResultInitString += "LOGMODE=\"ERRORS\";";
                        ResultInitString += "LOGFILE=\"" + CryptoAxLogFilePath + "\";";
                    }
                    break;
                case LogModes.LogAll: // полное журналирование
                    {
                        ResultInitString += "LOGMODE=\"FULL\";";
                        ResultInitString += "LOGFILE=\"" + CryptoAxLogFilePath + "\";";
                    }
                    break;
            }

            // включен ли режим использования библиотеки в качестве клиента
            if (EnableRemoteMode == true)
            {
                // Added whenever remote mode is on, even with an empty address, which gives
                // SERVER="";.
                ResultInitString += "SERVER=\"" + RemoteServerAddress + "\";";
            }

            // применяем значение адреса для сервера временных меток
            if (!String.IsNullOrEmpty(TimeStampServerAddress))
            {
                // The time-stamp URL needs no enabling flag, only a non-empty value, unlike the
                // OCSP address and the custom string below.
                ResultInitString += "TSP_URL=\"" + TimeStampServerAddress + "\";";
            }

            // применяем значение адреса OCSP-сервера
            if (EnableCustomOCSPAddress == true && !String.IsNullOrEmpty(CustomOCSPAddress))
            {
                ResultInitString += "OCSP_URL=\"" + CustomOCSPAddress + "\";";
            }

            // приписываем строку инициализации, введённую пользователем
            if (EnableCustomInitString == true && !String.IsNullOrEmpty(CustomInitString))
            {
                // Appended verbatim with no separator added before or after it, and always after
                // all generated pairs.
                ResultInitString += CustomInitString;
            }

            return ResultInitString;
        }

        public string CryptoInitString
        {
            get
            {
                // Recomputed from the current values on every read, so property changes show up
                // without re-reading the file.
                return GetInitString();
            }
        }

        public string PKIInitString
        {
            get
            {
                // Returns exactly the same string as CryptoInitString.
                return GetInitString();
            }
        }
    }
}
