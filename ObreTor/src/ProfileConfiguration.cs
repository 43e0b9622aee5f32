using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Xml;

namespace ObreTor
{
    /// <summary>
    /// Class desribes profile configuration and has value fields and methods.
    /// </summary>
    public class ProfileConfiguration
    {
        /// <summary>
        /// Enum describes the different profile types.
        /// </summary>
        public enum ProfileTypes
        {
            /// <summary>
            /// Profile types are stored in the files as their integer values, so members must keep
            /// their order and new ones must go at the end. GetProfileListByType also treats
            /// CoSignProfile as the highest valid value.
            /// </summary>
            SignProfile,                                // time-stamped DETACHED Raw-signature
            EncryptProfile,                             // raw-encryption for anyone
            DecryptProfile,                             // raw-decryption with particular key
            VerifyProfile,                              // time-stamped signature verification
            SignAndEncryptProfile,                      // Sign and then encrypt
            DecryptAndVerifyProfile,                    // Decrypt and then verify signature
            AddSignProfile,                             // time-stamped ATACHED Raw-signature
            CoSignProfile                               // Counter-Signature
        }

        #region Parameters description
        /// <summary>
        /// Data necessary for signature operation.
        /// </summary>
        public class SignatureParams
        {
            /// <summary>
            /// Written to the profile as "0" or "1" and read back as an XML boolean, which accepts
            /// both of those.
            /// </summary>
            public bool    bUseAttachedSignature;       // Flag for using attached signature , "No" means created the new signature file
            public bool    bUseBase64;                  // Flag for using base64 encoding
            public string  strUserCert                  = "";
            public string  strSignatureFolder           = "";
            public string  strSignatureFileMask         = ".sig";
            /// <summary>
            /// Written and read for SignProfile, AddSignProfile and CoSignProfile alike, since
            /// those three types share the signature_params element.
            /// </summary>
            public string  strSignatureVerificationProfileName = "";	// User here to store profilename for "signextra" and "signverification" fields procession for "add signature profile"
        }

        /// <summary>
        /// Data necessary for encryption operation.
        /// </summary>
        public class EncryptionParams
        {
            public bool         bUseBase64                      = false;
            public string       strUserCert                     = "";  
            /// <summary>
            /// Each entry becomes its own recepient_cert_id child element. Reading appends to this
            /// list, so ClearProfile must run first to avoid carrying over entries from an earlier
            /// read.
            /// </summary>
            public List<string> strRecepientCertificatesList    = new List<string>(0);
            public string       strEncryptedContainerFolder     = "";
            public string       strEncryptedContainerFileMask   = ".enc";
        }

        /// <summary>
        /// Data necessary for decryption operation.
        /// </summary>
        public class DecryptionParams
        {
            public string       strUserCert                     = "";
            public string       strDecryptedFilesFolder         = "";
            public string       strEncryptedContainerFileMask   = ".enc";
        }
        
        /// <summary>
        /// Data neccessary for signature verification operation.
        /// </summary>
        public class SignatureVerificationParams
        {
            public bool   bUseAttachedSignature;            // Flag for using attached signature , "No" means detached signature is used
            /// <summary>
            /// Default used whenever a verification profile has no signature_sender_cert_store
            /// attribute.
            /// </summary>
            public string strSignatureSenderCertStore = "sscu:My";
        }
        /// <summary>
        /// Data neccessary for encrypt and Sign (internally) operation.
        /// </summary>
        public class SignAndEncOperationParams
        {
            /// <summary>
            /// These hold profile names only. The referenced encryption and signature profiles are
            /// stored separately under their own types.
            /// </summary>
            public string strEncryptionProfileName = "";
            public string strSignatureProfileName = "";
        }
        /// <summary>
        /// Data neccessary for Decrypt and Verify Signature (internally) operation.
        /// </summary>
        public class DecryptAndVerifyOperationParams
        {
            public string strDecryptionProfileName = "";
            public string strSignatureVerificationProfileName = "";
        }

        /// <summary>
        /// One entry of profile.xml, as returned by GetProfileListByType. A value of -1 means the
        /// field was never filled.
        /// </summary>
        public class ProfileIndex
        {
            public string strProfileName    = "";
            public int iProfileType         = -1;
            public int iProfileIndex        = -1;
        }

        #endregion

        /// <summary>
        /// -1 means no type is set. WriteProfile, DeleteProfile and Exists refuse to act while this
        /// is -1 or the name is empty.
        /// </summary>
        public int iProfileType                                  = -1;
        public string strProfileName                             = "";
        /// <summary>
        /// Number of the file "&lt;index&gt;.xml" that holds this profile. It is set by
        /// WriteProfile and ReadProfile.
        /// </summary>
        public int iProfileIndex                                 = -1;

        public string strProfileFolder;

        public SignatureParams signatureParams                   = new SignatureParams();
        public EncryptionParams encryptionParams                 = new EncryptionParams();
        public DecryptionParams decryptionParams                 = new DecryptionParams();
        public SignatureVerificationParams signatureVerificationParams = new SignatureVerificationParams();
        public SignAndEncOperationParams signAndEncryptParams    = new SignAndEncOperationParams();
        public DecryptAndVerifyOperationParams decryptAndVerifyParams = new DecryptAndVerifyOperationParams();


        /// <summary>
        /// Highest index seen in profile.xml. It stays 0 when the index file is missing, and that 0
        /// becomes the file number of the first profile written.
        /// </summary>
        private int iLastProfileIndex = 0;

        /// <summary>
        /// ProfileConfiguration class constructor.
        /// </summary>
        /// <param name="strProfileFolder">Path to the folder where profile will be written.</param>
        public ProfileConfiguration(string strProfileFolder)
        {
            // ClearProfile runs before the folder is assigned. It does not touch strProfileFolder,
            // and GetLastProfileIndex needs the folder to locate profile.xml.
            ClearProfile();
            this.strProfileFolder = strProfileFolder;
            GetLastProfileIndex();
        }

        /// <summary>
        /// ProfileConfiguration class constructor
        /// </summary>
        /// <param name="src">Second ProfileConfiguration object to copy without changing.</param>
        public ProfileConfiguration(ProfileConfiguration src)
        {
            // Only the folder is taken from src. The new object starts with a cleared profile, not
            // a copy of src's settings.
            ClearProfile();
            strProfileFolder = src.strProfileFolder;
            GetLastProfileIndex();
        }

        /// <summary>
        /// Generates a new index for a new profile to be created.
        /// </summary>
        /// <returns>Profile index record in "profile_index" list.</returns>
        private int GetNewProfileIndex(ref int iGapStartingIndex, ref int iGapFinishingIndex)
        {
            // Finds a free file number by walking profile.xml in document order and stopping at
            // the first hole. For example, with indexes 0, 1, 4, the walk stops at 4 because the
            // previous index was 1. It returns 3, with the gap start set to 1 and the gap end set
            // to 4. With no hole (0, 1, 2), it returns the last index plus one, which is 3, and
            // both gap values are set to -1.
            XmlDocument xmlProfileIndex = GetProfileIndexDocument();
            if (xmlProfileIndex == null)
            {
                iLastProfileIndex = 0;
                return iLastProfileIndex;
            }

            // Starting at 0 means that a first entry with index 0 or 1 is not a hole. A first
            // entry with index 3 is a hole: it returns 2 with the gap start set to 0.
            int iPreviousIndex = 0;
            int iCurrentIndex = 0;
            foreach (XmlNode xmlCurrentProfile in xmlProfileIndex.SelectNodes("/profile_index/profile"))
            {
                iCurrentIndex = Convert.ToInt32(xmlCurrentProfile.Attributes["index"].InnerText);
                if (iCurrentIndex > iPreviousIndex + 1)
                {
                    iGapStartingIndex = iPreviousIndex;
                    iGapFinishingIndex = iCurrentIndex;
                    // Returns the top of the hole rather than its bottom. Lower free numbers are
                    // only found on later calls.
                    return iCurrentIndex - 1;
                }
                // iLastProfileIndex only ever grows here and in GetLastProfileIndex. A value found
                // on an earlier call persists even if profile.xml now holds smaller numbers.
                if (iCurrentIndex > iLastProfileIndex)
                {
                    iLastProfileIndex = iCurrentIndex;
                }
                iPreviousIndex = iCurrentIndex;
            }
            iGapStartingIndex = -1;
            iGapFinishingIndex = -1;
            return iLastProfileIndex + 1;
        }

        /// <summary>
        /// Finds the largest index in profile file to generate a new profile index.
        /// </summary>
        /// <returns>The largest index in profile file.</returns>
        public int GetLastProfileIndex()
        {
            XmlDocument xmlProfileIndex = GetProfileIndexDocument();
            if (xmlProfileIndex == null)
            {
                iLastProfileIndex = 0;
                return iLastProfileIndex;
            }
            // Attributes are read without null checks, so every profile entry must carry a numeric
            // "index" attribute. Otherwise Convert or the indexer throws.
            foreach (XmlNode xmlCurrentProfile in xmlProfileIndex.SelectNodes("/profile_index/profile"))
            {
                int iCurrentIndex = Convert.ToInt32(xmlCurrentProfile.Attributes["index"].InnerText);
                if (iCurrentIndex > iLastProfileIndex)
                {
                    iLastProfileIndex = iCurrentIndex;
                }
            }
            return iLastProfileIndex;
        }

        /// <summary>
        /// Reads profile from a file with the specified index.
        /// </summary>
        /// <param name="iProfileIndex">Index of profile to be read.</param>
        /// <returns>True if reading is successfully conducted, false otherwise.</returns>
        public bool ReadProfileByIndex(int iProfileIndex)
        {
            XmlDocument xmlProfileDocument = GetProfileIndexDocument();
            if (xmlProfileDocument == null)
            {
                return false;
            }

            // The index number is resolved to a name and type, and the profile is then loaded
            // through ReadProfile. The number itself is not used to open the file directly.
            foreach (XmlNode xmlProfile in xmlProfileDocument.SelectNodes("/profile_index/profile"))
            {
                if (Convert.ToInt32(xmlProfile.Attributes["index"].InnerText) == iProfileIndex)
                {
                    string strProfileName = xmlProfile.Attributes["name"].InnerText;
                    int iProfileType = Convert.ToInt32(xmlProfile.Attributes["type"].InnerText);
                    return ReadProfile(strProfileName, iProfileType);
                }
            }
            return false;
        }

        /// <summary>
        /// Deletes profile from a file.
        /// </summary>
        /// <param name="strProfileName">Profile name to be deleted.</param>
        /// <param name="iProfileType">Profile type to be deleted.</param>
        /// <returns>True if deletion is successfully conducted, false otherwise.</returns>
        public bool DeleteProfile(string strProfileName, int iProfileType)
        {
            this.strProfileName = strProfileName;
            this.iProfileType = iProfileType;
            return DeleteProfile();
        }

        /// <summary>
        /// Overload function for deleting profile with respect to internal fields.
        /// </summary>
        /// <returns>True if deletion is successful, false otherwise.</returns>
        public bool DeleteProfile()
        {
            // Both the name and the type identify a profile. The same name may exist under several
            // types.
            if ((strProfileName == "") || (iProfileType == -1))
            {
                return false;
            }
            XmlDocument xmlProfileIndex = GetProfileIndexDocument();
            int iIndex = -1;
            if (xmlProfileIndex != null)
            {
                foreach (XmlNode xmlProfile in xmlProfileIndex.SelectNodes("/profile_index/profile"))
                {
                    // Only the first entry matching both the name and the type is removed.
                    if (xmlProfile.Attributes["name"].InnerText == strProfileName && Convert.ToInt32(xmlProfile.Attributes["type"].InnerText) == iProfileType)
                    {
                        iIndex = Convert.ToInt32(xmlProfile.Attributes["index"].InnerText);
                        xmlProfileIndex.DocumentElement.RemoveChild(xmlProfile);
                        break;
                    }
                }
                if (iIndex != -1)
                {
                    // The index is saved before the profile file is deleted. If the delete fails,
                    // the entry is already gone from profile.xml.
                    xmlProfileIndex.Save(strProfileFolder + "\\profile.xml");
                    GetLastProfileIndex();
                    File.Delete(strProfileFolder + "\\" + iIndex.ToString() + ".xml");
                }
            }
            else
            {
                return false;
            }
            // This also returns true when profile.xml exists but no matching entry was found; in
            // that case nothing is deleted. It returns false only for missing input or a missing
            // or empty index file.
            return true;
        }

        /// <summary>
        /// Writes profile to a file.
        /// </summary>
        /// <returns>True if writing is successful, false otherwise.</returns>
        public bool WriteProfile()
        {
            if ((strProfileName == "") || (iProfileType == -1))
            {
                return false;
            }

            string strProfilePath = "";
            int iCurrentIndex = -1;

            // Failures in reading or writing the index and the profile file are caught here and
            // reported in a message box. The method then returns false instead of throwing.
            try
            {
                XmlDocument xmlProfileIndex = GetProfileIndexDocument();
                StreamWriter streamProfile;

                // если файл с профилями уже есть, перебираем профили в ним
                if (xmlProfileIndex != null)
                {
                    // This node list is taken before any insert.
                    XmlNodeList xmlProfiles = xmlProfileIndex.SelectNodes("/profile_index/profile");
                    foreach (XmlNode xmlCurrentProfile in xmlProfiles)
                    {
                        // если записываемый профиль уже есть в файле
                        if ((xmlCurrentProfile.Attributes["name"].InnerText == strProfileName) &&
                            (Convert.ToInt32(xmlCurrentProfile.Attributes["type"].InnerText) == iProfileType))
                        {
                            // запоминаем номер файла и узнаем существующий путь к нему
                            iCurrentIndex = Convert.ToInt32(xmlCurrentProfile.Attributes["index"].InnerText);
                        }
                        // This scan raises iLastProfileIndex before GetNewProfileIndex runs, so
                        // the no-gap case returns a number above every existing index.
                        int iIndex = Convert.ToInt32(xmlCurrentProfile.Attributes["index"].InnerText);
                        if (iIndex > iLastProfileIndex)
                        {
                            // запоминаем самый большой номер файла
                            iLastProfileIndex = iIndex;
                        }
                    }

                    // Overwriting an existing name and type keeps its file number and leaves
                    // profile.xml unchanged. Only "<index>.xml" is rewritten.
                    if (iCurrentIndex != -1)
                    {
                        // такой профиль уже был, надо перезаписать
                        iProfileIndex = iCurrentIndex;
                        strProfilePath = strProfileFolder + "\\" + iCurrentIndex.ToString() + ".xml";
                    }
                    else
                    {
                        //такого профиля не было, надо записать
                        int iGapStartingIndex = -1;
                        int iGapFinishingIndex = -1;
                        // The gap values tell where the new entry should go in profile.xml, so the
                        // index stays ordered by number. The gap scan relies on that order.
                        int iNewIndex = GetNewProfileIndex(ref iGapStartingIndex, ref iGapFinishingIndex); // генерируем новый номер


                        strProfilePath = strProfileFolder + "\\" + iNewIndex.ToString() + ".xml";
                        // добавляем новый элемент в файл с профилями
                        XmlElement xmlNode = xmlProfileIndex.CreateElement("profile");
                        xmlNode.SetAttribute("name", strProfileName);
                        xmlNode.SetAttribute("type", iProfileType.ToString());
                        xmlNode.SetAttribute("index", iNewIndex.ToString());
                        if (iGapStartingIndex == -1)
                        {
                            xmlProfileIndex.DocumentElement.AppendChild(xmlNode); // в конец
                        }
                        else
                        {
                            // The new entry goes right before the entry that ends the gap. With
                            // indexes 0, 1, 4 the gap end is 4, and the new entry 3 is placed
                            // before it.
                            xmlProfileIndex.DocumentElement.InsertBefore(xmlNode, xmlProfileIndex.SelectSingleNode("/profile_index/profile[@index='" + iGapFinishingIndex + "']"));
                        }
                        // The index is saved before the profile file is written. If writing the
                        // profile then fails, profile.xml lists an entry whose file may be
                        // missing.
                        xmlProfileIndex.Save(strProfileFolder + "\\profile.xml");

                        iProfileIndex = iNewIndex;
                    }
                }
                else
                {
                    // если файл с профилями еще не создан
                    int iNewIndex = iLastProfileIndex;

                    strProfilePath = strProfileFolder + "\\" + iLastProfileIndex.ToString() + ".xml";
                    // создаем и записываем файл с профилями
                    streamProfile = new StreamWriter(strProfileFolder + "\\profile.xml", false, System.Text.Encoding.UTF8);
                    using(XmlWriter writer = XmlWriter.Create(streamProfile, new XmlWriterSettings { CloseOutput = true }))
                    {
                        writer.WriteStartElement("profile_index");
                        writer.WriteStartElement("profile");
                        writer.WriteAttributeString("name", strProfileName);
                        writer.WriteAttributeString("type", iProfileType.ToString());
                        writer.WriteAttributeString("index", iNewIndex.ToString());
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                    }
                    streamProfile.Close();

                    iProfileIndex = iNewIndex;
                }

                // The profile file is rewritten whole. Only the parameter block that matches
                // iProfileType is written, and the other parameter objects are ignored.
                streamProfile = new StreamWriter(strProfilePath, false, System.Text.Encoding.UTF8);
                using (XmlWriter writer = XmlWriter.Create(streamProfile, new XmlWriterSettings { CloseOutput = true }))
                {
                    writer.WriteStartElement("profile");
                    // The type and name are written into the profile file as well. ReadProfile
                    // takes them from here, not from profile.xml.
                    writer.WriteAttributeString("type", iProfileType.ToString());
                    writer.WriteAttributeString("name", strProfileName);

                    // записываем соответствующий профиль в файл
                    if ((iProfileType == (int)ProfileTypes.SignProfile) || (iProfileType == (int)ProfileTypes.AddSignProfile) || (iProfileType == (int)ProfileTypes.CoSignProfile))
                    {
                        writer.WriteStartElement("signature_params");
                        // bool is stored as "0" or "1" via Convert.ToInt32, and ReadProfile parses
                        // it back with ReadContentAsBoolean.
                        writer.WriteAttributeString("use_attached_signature", Convert.ToInt32(signatureParams.bUseAttachedSignature).ToString());
                        writer.WriteAttributeString("use_base64", Convert.ToInt32(signatureParams.bUseBase64).ToString());
                        writer.WriteAttributeString("signature_file_mask", signatureParams.strSignatureFileMask);
                        writer.WriteAttributeString("signature_folder", signatureParams.strSignatureFolder);
                        writer.WriteAttributeString("user_cert_id", signatureParams.strUserCert);
                        writer.WriteAttributeString("signature_verification_profile_name", signatureParams.strSignatureVerificationProfileName);
                        writer.WriteEndElement();
                    }

                    if (iProfileType == (int)ProfileTypes.EncryptProfile)
                    {
                        writer.WriteStartElement("encryption_params");
                        writer.WriteAttributeString("use_base64", Convert.ToInt32(encryptionParams.bUseBase64).ToString());
                        writer.WriteAttributeString("encrypted_containers_file_mask", encryptionParams.strEncryptedContainerFileMask);
                        writer.WriteAttributeString("encrypted_containers_folder", encryptionParams.strEncryptedContainerFolder);
                        writer.WriteAttributeString("user_cert_id", encryptionParams.strUserCert);
                        for (int i = 0; i < encryptionParams.strRecepientCertificatesList.Count; ++i)
                        {
                            writer.WriteStartElement("recepient_cert_id");
                            writer.WriteAttributeString("id", encryptionParams.strRecepientCertificatesList[i]);
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                    }

                    if (iProfileType == (int)ProfileTypes.DecryptProfile)
                    {
                        writer.WriteStartElement("decryption_params");
                        // The attribute is named "encrypted_container_file_mask" here. ReadProfile
                        // also accepts the plural form used in encryption_params.
                        writer.WriteAttributeString("encrypted_container_file_mask", decryptionParams.strEncryptedContainerFileMask);
                        writer.WriteAttributeString("decrypted_files_folder", decryptionParams.strDecryptedFilesFolder);
                        writer.WriteAttributeString("user_cert_id", decryptionParams.strUserCert);
                        writer.WriteEndElement();
                    }

                    if (iProfileType == (int)ProfileTypes.VerifyProfile)
                    {
                        writer.WriteStartElement("signature_verification_params");
                        writer.WriteAttributeString("use_attached_signature", Convert.ToInt32(signatureVerificationParams.bUseAttachedSignature).ToString());
                        writer.WriteAttributeString("signature_sender_cert_store", signatureVerificationParams.strSignatureSenderCertStore);
                        writer.WriteEndElement();
                    }

                    if (iProfileType == (int)ProfileTypes.SignAndEncryptProfile)
                    {
                        writer.WriteStartElement("sign_and_encrypt_params");
                        writer.WriteAttributeString("encryption_profile_name", signAndEncryptParams.strEncryptionProfileName);
                        writer.WriteAttributeString("signature_profile_name", signAndEncryptParams.strSignatureProfileName);
                        writer.WriteEndElement();
                    }

                    if (iProfileType == (int)ProfileTypes.DecryptAndVerifyProfile)
                    {
                        // This element name must match exactly the name checked in ReadProfile.
                        writer.WriteStartElement("dercypt_and_verify_params");
                        writer.WriteAttributeString("decryption_profile_name", decryptAndVerifyParams.strDecryptionProfileName);
                        writer.WriteAttributeString("signature_verification_profile_name", decryptAndVerifyParams.strSignatureVerificationProfileName);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                streamProfile.Close();
            }
            catch (Exception exc)
            {
                MessageBoxEx.Show("Не удалось записать профиль.\r\nСообщение об ошибке: " + exc.Message + ".", "Ошибка записи профиля");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets up default values for the ProfileConfiguration class object.
        /// </summary>
        public void ClearProfile()
        {
            // iProfileIndex and strProfileFolder are left as they are. Every parameter object is
            // replaced with a fresh default instance.
            iProfileType = -1;
            strProfileName = "";
            signatureParams = new SignatureParams();
            encryptionParams = new EncryptionParams();
            decryptionParams = new DecryptionParams();
            signatureVerificationParams = new SignatureVerificationParams();
            signAndEncryptParams = new SignAndEncOperationParams();
            decryptAndVerifyParams = new DecryptAndVerifyOperationParams();
        }

        /// <summary>
        /// Reads profile from a file (actually, in xml format).
        /// </summary>
        /// <param name="strProfileName">Name of profile to be read from file.</param>
        /// <param name="iProfileType">Type of profile to be red from file.</param>
        /// <returns>True if reading is successfully conducted, false otherwise.</returns>
        public bool ReadProfile(string strProfileName, int iProfileType)
        {

            // Clearing first is needed because reading only assigns the attributes it finds, and
            // recipient certificates are appended to the list.
            ClearProfile();

            // The file number comes from profile.xml. A name and type that are missing there
            // return false without opening any file.
            int iResult = Exists(strProfileName, iProfileType);
            if (iResult == -1)
            {
                return false;
            }
            iProfileIndex = iResult;
            // Unlike WriteProfile, this read is not wrapped in try, so a missing or malformed
            // profile file throws to the caller.
            StreamReader streamReader = new StreamReader(strProfileFolder + "\\" + iResult.ToString() + ".xml", System.Text.Encoding.UTF8);
            using (XmlTextReader xmlReader = new XmlTextReader(streamReader))
            {

                while (xmlReader.Read())
                {
                    // выход из цикла по окончанию корневого элемента файла
                    if (xmlReader.NodeType == XmlNodeType.EndElement) break;
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        if (xmlReader.Name == "profile")
                        {
                            // Each element in the profile file is expected to carry at least one
                            // attribute. The do/while reads the current node's name before
                            // checking whether a move succeeded.
                            xmlReader.MoveToFirstAttribute();
                            do
                            {
                                switch (xmlReader.Name)
                                {
                                    case "type": // Тип текущего профиля
                                        // These overwrite the name and type passed in with the
                                        // values stored in the file. The final check below rejects
                                        // the result if either is empty or missing.
                                        this.iProfileType = xmlReader.ReadContentAsInt();
                                        break;
                                    case "name": // Имя текущего профиля
                                        this.strProfileName = xmlReader.ReadContentAsString();
                                        break;
                                }
                            } while (xmlReader.MoveToNextAttribute());
                        }

                        if (xmlReader.Name == "signature_params")
                        {
                            xmlReader.MoveToFirstAttribute();
                            do
                            {
                                switch (xmlReader.Name)
                                {
                                    case "use_attached_signature": // Флаг указания, что подпись должна быть вложенной в исходный файл
                                        signatureParams.bUseAttachedSignature = xmlReader.ReadContentAsBoolean();
                                        break;
                                    case "use_base64": // Флаг указания на использование кодирования base-64
                                        signatureParams.bUseBase64 = xmlReader.ReadContentAsBoolean();
                                        break;
                                    case "signature_file_mask": // Маска имени файла подписи
                                        signatureParams.strSignatureFileMask = xmlReader.ReadContentAsString();
                                        break;
                                    case "signature_folder": // Путь к папке с файлами подписи
                                        signatureParams.strSignatureFolder = xmlReader.ReadContentAsString();
                                        break;
                                    case "user_cert_id": // ID пользовательского сертификата
                                        signatureParams.strUserCert = xmlReader.ReadContentAsString();
                                        break;
                                    case "signature_verification_profile_name": // Профиль проверки подписи ("SignExtra" leaks only)
                                        signatureParams.strSignatureVerificationProfileName = xmlReader.ReadContentAsString();
                                        break;
                                }
                            } while (xmlReader.MoveToNextAttribute());
                        }

                        if (xmlReader.Name == "encryption_params")
                        {
                            xmlReader.MoveToFirstAttribute();
                            do
                            {
                                switch (xmlReader.Name)
                                {
                                    case "use_base64": // Флаг указания на использование кодирования base-64
                                        encryptionParams.bUseBase64 = xmlReader.ReadContentAsBoolean();
                                        break;
                                    case "encrypted_containers_file_mask": // Маска имени файла зашифрованного файла
                                        encryptionParams.strEncryptedContainerFileMask = xmlReader.ReadContentAsString();
                                        break;
                                    case "encrypted_containers_folder": // Путь к папке с зашифрованными файлами
                                        encryptionParams.strEncryptedContainerFolder = xmlReader.ReadContentAsString();
                                        break;
                                    case "user_cert_id": // ID пользовательского сертификата
                                        encryptionParams.strUserCert = xmlReader.ReadContentAsString();
                                        break;
                                }
                            } while (xmlReader.MoveToNextAttribute());
                        }

                        // Only the first attribute, "id", is read. Entries are appended in file
                        // order.
                        if (xmlReader.Name == "recepient_cert_id")
                        {
                            if (xmlReader.MoveToFirstAttribute())
                            {
                                encryptionParams.strRecepientCertificatesList.Add(xmlReader.ReadContentAsString());
                            }
                        }

                        if (xmlReader.Name == "decryption_params")
                        {
                            xmlReader.MoveToFirstAttribute();
                            do
                            {
                                switch (xmlReader.Name)
                                {
                                    case "encrypted_container_file_mask":
                                    // Both spellings are accepted, so files with either attribute
                                    // name load the mask.
                                    case "encrypted_containers_file_mask": // Маска имени файла зашифрованного файла
                                        decryptionParams.strEncryptedContainerFileMask = xmlReader.ReadContentAsString();
                                        break;
                                    case "decrypted_files_folder": // Путь к папке с расшифрованными файлами
                                        decryptionParams.strDecryptedFilesFolder = xmlReader.ReadContentAsString();
                                        break;
                                    case "user_cert_id": // ID пользовательского сертификата
                                        decryptionParams.strUserCert = xmlReader.ReadContentAsString();
                                        break;
                                }
                            } while (xmlReader.MoveToNextAttribute());
                        }

                        if (xmlReader.Name == "signature_verification_params")
                        {
                            xmlReader.MoveToFirstAttribute();
                            do
                            {
                                switch (xmlReader.Name)
                                {
                                    case "use_attached_signature": // Флаг указания, что подпись должна быть вложенной в исходный файл
                                        signatureVerificationParams.bUseAttachedSignature = xmlReader.ReadContentAsBoolean();
                                        break;
                                    case "signature_sender_cert_store": // Set of certificates to search Cerificate of Signature sender according it'SDN
                                        signatureVerificationParams.strSignatureSenderCertStore = xmlReader.ReadContentAsString();
                                        break;
                                }
                            } while (xmlReader.MoveToNextAttribute());
                        }
                        if (xmlReader.Name == "sign_and_encrypt_params")
                        {
                            xmlReader.MoveToFirstAttribute();
                            do
                            {
                                switch (xmlReader.Name)
                                {
                                    case "encryption_profile_name": // Current encryption profile name
                                        signAndEncryptParams.strEncryptionProfileName = xmlReader.ReadContentAsString();
                                        break;
                                    case "signature_profile_name": // Current signature profile name
                                        signAndEncryptParams.strSignatureProfileName = xmlReader.ReadContentAsString();
                                        break;
                                }
                            } while (xmlReader.MoveToNextAttribute());
                        }
                        if (xmlReader.Name == "dercypt_and_verify_params")
                        {
                            xmlReader.MoveToFirstAttribute();
                            do
                            {
                                switch (xmlReader.Name)
                                {
                                    case "decryption_profile_name":	// Name of profile used for decryption
                                        decryptAndVerifyParams.strDecryptionProfileName = xmlReader.ReadContentAsString();
                                        break;
                                    case "signature_verification_profile_name":	// Name of profile used for signature verification
                                        decryptAndVerifyParams.strSignatureVerificationProfileName = xmlReader.ReadContentAsString();
                                        break;
                                }
                            } while (xmlReader.MoveToNextAttribute());
                        }
                    }
                }
            }
            streamReader.Close();
            // The result is false if the file lacked a name or type on its profile element, even
            // though profile.xml listed it.
            if ((this.strProfileName == "") || (this.iProfileType == -1))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets profile access information based on it type.
        /// </summary>
        /// <param name="iProfileType">Type of profile or "-1" for all profiles</param>
        /// <returns>Profile indexes or null for access error or empty list for empty profiles.
        /// "-1" all profiles "[0-7]" - particilar profile type.</returns>
        public List<ProfileIndex> GetProfileListByType(int iProfileType)
        {
            // Valid values are -1 (all types) through 7 (CoSignProfile). Anything else returns
            // null, which differs from the empty list returned when profile.xml is missing.
            if ((iProfileType < -1) || (iProfileType > (int)ProfileTypes.CoSignProfile))
            {
                return null;
            }
            List<ProfileIndex> profileIndexList = new List<ProfileIndex>(0);
            XmlDocument xmlProfileIndex = GetProfileIndexDocument();
            if (xmlProfileIndex == null)
            {
                return profileIndexList;
            }
            foreach (XmlNode xmlCurrentProfile in xmlProfileIndex.SelectNodes("/profile_index/profile"))
            {
                // With -1, every entry is returned in profile.xml order.
                if ((Convert.ToInt32(xmlCurrentProfile.Attributes["type"].InnerText) == iProfileType) || (iProfileType == -1))
                {
                    ProfileIndex profileIndex = new ProfileIndex();
                    profileIndex.iProfileType = Convert.ToInt32(xmlCurrentProfile.Attributes["type"].InnerText);
                    profileIndex.strProfileName = xmlCurrentProfile.Attributes["name"].InnerText;
                    profileIndex.iProfileIndex = Convert.ToInt32(xmlCurrentProfile.Attributes["index"].InnerText);
                    profileIndexList.Add(profileIndex);

                }
            }
            return profileIndexList;
        }
        /// <summary>
        /// Checks whether profile exists.
        /// </summary>
        /// <param name="strProfileName">Name of profile to be checked.</param>
        /// <param name="iProfileType">Type of profile to be checked.</param>
        /// <returns>Index of profile in file or -1, if profile doesn't exist.</returns>
        public int Exists(string strProfileName, int iProfileType)
        {
            // Empty name or unset type is reported as not found, the same as a real miss.
            if ((strProfileName == "") || (iProfileType == -1))
            {
                return -1;
            }
            XmlDocument xmlProfileIndex = GetProfileIndexDocument();
            if (xmlProfileIndex != null)
            {
                foreach (XmlNode xmlCurrentProfile in xmlProfileIndex.SelectNodes("/profile_index/profile"))
                {
                    if ((xmlCurrentProfile.Attributes["name"].InnerText == strProfileName)
                    && (Convert.ToInt32(xmlCurrentProfile.Attributes["type"].InnerText) == iProfileType))
                    {
                        // The first match in document order wins if profile.xml holds duplicate
                        // name and type pairs.
                        return Convert.ToInt32(xmlCurrentProfile.Attributes["index"].InnerText);
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Loads the profile index document from the profile folder.
        /// </summary>
        /// <returns>Profile index document or null, if the file doesn't exist or is empty.</returns>
        private XmlDocument GetProfileIndexDocument()
        {
            XmlDocument profileIndexDocument = new XmlDocument();
            // The index file is always "profile.xml" directly under strProfileFolder.
            if (!File.Exists(strProfileFolder + "\\profile.xml"))
            {
                return null;
            }

            // поскольку File.Exist не показывает, что файл существует, пытаемся его открыть и проверить содержимое
            Stream streamProfile = new FileStream(strProfileFolder + "\\profile.xml", FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
            // A zero-length file counts as no index, so callers treat it like a missing file and
            // WriteProfile recreates it.
            if (streamProfile.Length == 0)
            {
                streamProfile.Close();
                return null;
            }
            // Malformed XML throws from Load; the stream is closed on that path too.
            try
            {
                profileIndexDocument.Load(streamProfile);
            }
            finally
            {
                streamProfile.Close();
            }

            return profileIndexDocument;
        }
    }
}
