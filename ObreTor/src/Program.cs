/*
 * Runs a Windows Forms tool that signs, encrypts, decrypts and verifies files, and registers and
 * unregisters its COM classes. Main turns the command line into a numeric method id, taken from a
 * single file's extension or from switches. Each id is an offset from one past the last profile
 * index. Main then starts the external service, starts the loading thread and dispatches to the
 * matching form or operation. Email variants run the plain operation and then relaunch this
 * executable with the EmailFiles switch; GetStartPath finds that executable by reading back the
 * CodeBase value that SetCOMInformation writes.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Microsoft.Win32;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace ObreTor
{
    /// <summary>
    /// Static entry class; besides Main it holds the registry helpers behind the RegServer and
    /// UnregServer switches and the service start used before any form is shown.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Guards the two one-time Windows Forms setup calls in Main.
        /// SetCompatibleTextRenderingDefault throws once a window exists, so the static flag keeps
        /// a repeated Main call in the same process from making it again.
        /// </summary>
        public static bool bHasBeenInitialized = false;

        /// <summary>
        /// Sign is 1 and the rest follow, so Encrypt is 2, Decrypt 3, Settings 9 and ConvertSign
        /// 10. These values are added to profile indexes in GetOperationDefaultCommand and in
        /// Main's default-profile checks.
        /// </summary>
        public enum OperationType { Sign = 1, Encrypt, Decrypt, Verify, SignAndEncrypt, DecryptAndVerify, AddSign, CoSign, Settings, ConvertSign };

        /// <summary>
        /// Win32 imports for bringing a window to the foreground and activating it.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr intPtr);
        [DllImport("user32.dll")]
        public static extern IntPtr SetActiveWindow(IntPtr intPtr);
        /// <summary>
        /// Finds this executable through its own COM registration. The ProgID's CLSID default value
        /// leads to CLSID\{guid}\InprocServer32, whose CodeBase value holds a file URL. If any step
        /// throws, a message box is shown and an empty string is returned.
        /// </summary>
        public static string GetStartPath()
        {
            string strStartFilePath = "";
            try
            {
                // CreateSubKey opens the key or creates it when absent, so a missing registration
                // yields an empty default value rather than a null key.
                RegistryKey key = Registry.ClassesRoot.CreateSubKey("ObreTor.ContextMenuHandler\\CLSID", RegistryKeyPermissionCheck.ReadSubTree);
                // The default value is the braced CLSID that InnerRegisterObject writes;
                // Convert.ToString turns a missing value into an empty string.
                string id = Convert.ToString(key.GetValue(""));
                key.Close();
                string strRegistryFilePath = "CLSID\\" + id + "\\InprocServer32";
                key = Registry.ClassesRoot.CreateSubKey(strRegistryFilePath, RegistryKeyPermissionCheck.ReadSubTree);
                string fullPath = Convert.ToString(key.GetValue("CodeBase"));
                key.Close();
                string pattern = @"file:\\\";
                // A CodeBase shorter than eight characters, such as an empty one, makes Substring
                // throw; the catch below turns that into the message and an empty result.
                strStartFilePath = fullPath.Substring(pattern.Length);
            }
            catch(Exception ex)
            {
                MessageBoxEx.Show("Не удалось получить путь к исполняемому файлу! Сообщение об ошибке: " + ex.Message + ".", "Ошибка получения пути к исполняемому файлу");
            }
            return strStartFilePath;
        }
        /// <summary>
        /// Computes a menu command id by adding the enum value to the last profile index. For
        /// example, last index 4 and Encrypt (2) give 6. When no profile folder is configured, the
        /// result is the bare Settings value, 9.
        /// </summary>
        public static uint GetOperationDefaultCommand(OperationType operationType)
        {
            bool bProfileFolderEmpty = false;
            ApplicationConfiguration newConfiguration = new ApplicationConfiguration();
            if (newConfiguration.ProfileFolder == "")
            {
                bProfileFolderEmpty = true;
            }
            // The profile index is read and converted before the empty-folder check, so this runs
            // even when Settings is returned. Convert.ToUInt32 throws OverflowException on a
            // negative index.
            ProfileConfiguration newProfileList = new ProfileConfiguration(newConfiguration.ProfileFolder);
            uint iStartingNumber = Convert.ToUInt32(newProfileList.GetLastProfileIndex());
            if (bProfileFolderEmpty)
            {
                return Convert.ToUInt32(OperationType.Settings);
            }
            return iStartingNumber + Convert.ToUInt32(operationType);
        }

        /// <summary>
        /// Windows Forms dialogs and the COM objects used below need a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                // With no arguments nothing runs, not even the service start.
                if (args.Length == 0)
                    return;
                if (!bHasBeenInitialized)
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    bHasBeenInitialized = true;
                }
                string fileName = "";
                string fileName2 = "";
                // Switch names are compared case-insensitively after leading delimiters are
                // trimmed, so /FileName:x, -filename:x and "FileName:x are all accepted.
                string fileNameSwitch = "FileName:";
                string fileNameSwitch2 = "FileName2:";
                string serviceSwitch = "StartService";
                string regServerSwitch = "RegServer";
                string unregServerSwitch = "UnregServer";
                string runConfigSwitch = "RunConfig";
                string sendEmailSwitch = "EmailFiles";

                ApplicationConfiguration newConfiguration = new ApplicationConfiguration();
                ProfileConfiguration newProfileList = new ProfileConfiguration(newConfiguration.ProfileFolder);
                // Method ids share one number range with profile indexes, starting one past the
                // last index. iFunction stays -1 until a recognised file or a method switch sets
                // it.
                int iStartingNumber = newProfileList.GetLastProfileIndex()+1;
                int iFunction = -1;

                bool bForceAttachedSignature = false;
                bool bForceBase64 = false;
                bool bThrowExceptions = false;
                bool bBlockAttachedCheckbox = false;
                bool bIgnoreExtension = false;
                string MethodIdSwitch = "MethodId:";
                string MethodNameSwitch = "MethodName:";
                string ForceAttachedSwitch = "ForceAttached";
                string ForceBase64Switch = "ForceBase64";
                string BlockAttachedCheckboxSwitch = "BlockAttachedCheckbox";
                string ThrowExceptionsSwitch = "ThrowExceptions";
                string IgnoreExtensionSwitch = "IgnoreExtension";
                // A lone argument that names an existing file, as when a file is opened by
                // association, picks its command from the extension: .dcl, .enc or .sig. Any other
                // extension leaves Command.None.
                if (args.GetLength(0) == 1 && File.Exists(args[0]))
                {
                    fileName = args[0];

                    string extension = Path.GetExtension(fileName).ToLowerInvariant();
                    ContextMenuHandler.Command startCommand = ContextMenuHandler.Command.None;
                    if (extension == ".dcl")
                        startCommand = ContextMenuHandler.Command.DecryptCB;
                    else
                    if (extension == ".enc")
                        startCommand = ContextMenuHandler.Command.Decrypt;
                    else
                    if (extension == ".sig")
                        startCommand = ContextMenuHandler.Command.Verify;
                    // Uses the same offset scheme as the switches, so the dispatch below does not
                    // depend on how the command was chosen.
                    iFunction = iStartingNumber + (int)startCommand;
                }
                else
                {
				// First pass: the service, registration, configuration and email switches must
				// equal the whole trimmed argument. Each one ends Main at once, so it wins over
				// anything else on the command line.
				foreach(string thisArg in args)
				{
					// Only leading delimiters are trimmed, so a value keeps its inner colons and
					// backslashes: FileName:C:\a.txt still yields C:\a.txt.
					char[] limiters = new char[] {'-', '"', '\'', ',', ';', ':', '*', '/', ' ', '\\'};
					string cleanedString = thisArg.TrimStart(limiters);
					if (cleanedString.ToLower().CompareTo( serviceSwitch.ToLower()) == 0)
					{
						// StartService only launches and waits for the configured service; nothing
						// else runs for this switch.
						StartService(new ApplicationConfiguration());
						return;
					}
					if (cleanedString.ToLower().CompareTo( regServerSwitch.ToLower()) == 0)
					{
						RegisterObject();
						return;
					}
					if (cleanedString.ToLower().CompareTo( unregServerSwitch.ToLower()) == 0)
					{
						UnregisterObject(false);
						return;
					}
					// RunConfig starts the service and opens the configurator directly, without
					// reading profiles or computing a method id.
					if (cleanedString.ToLower().CompareTo( runConfigSwitch.ToLower()) == 0)
					{
						StartService(new ApplicationConfiguration());
						LoadFormHandler.StartThread();
						Application.Run(new ContextMenuHandlerConfiguration());
						LoadFormHandler.StopThread();
						return;
					}
					// EmailFiles is the switch this program passes to itself when relaunching
					// after an email-variant operation. It only attaches the named files and opens
					// a mail popup.
					if (cleanedString.ToLower().CompareTo( sendEmailSwitch.ToLower()) == 0)
					{
						LoadFormHandler.StopThread();
						// Rescans every argument for the two file switches, since they may come
						// before or after EmailFiles.
						foreach (string emailArg in args)
						{
							string cleanedEmailArg = emailArg.TrimStart(limiters);
							if (cleanedEmailArg.ToLower().IndexOf(fileNameSwitch.ToLower()) != -1)
								fileName = cleanedEmailArg.Substring(fileNameSwitch.Length);
							if (cleanedEmailArg.ToLower().IndexOf(fileNameSwitch2.ToLower()) != -1)
								fileName2 = cleanedEmailArg.Substring(fileNameSwitch2.Length);
						}
						MAPIHandler newMessage = new MAPIHandler();
						const string popupTitle = "Отправка: ";
						string popupMessage = popupTitle;
						if (!String.IsNullOrEmpty(fileName))
						{
							newMessage.AddAttachment(fileName);
							popupMessage += Path.GetFileName(fileName);
						}
						if (!String.IsNullOrEmpty(fileName2))
						{
							newMessage.AddAttachment(fileName2);
							popupMessage += "; " + Path.GetFileName(fileName2);
						}
						// The first text is a one-line title. The second splits the same text into
						// lines: title: a.txt; a.txt.sig becomes title:, a.txt and a.txt.sig on
						// separate lines.
						newMessage.SendMailPopup(popupMessage, popupMessage.Replace(": ", ":\r\n").Replace("; ", "\r\n"));
						return;
					}
				}
				// Second pass: switches are found anywhere in the trimmed argument with IndexOf,
				// but each value is taken from the start of the argument by the switch's length.
				// FileName: does not match FileName2: because the digit comes before the colon.
				foreach(string thisArg in args)
				{
					char[] limiters = new char[] {'-', '"', '\'', ',', ';', ':', '*', '/', ' ', '\\'};
					string cleanedString = thisArg.TrimStart(limiters);
					if (cleanedString.ToLower().IndexOf( fileNameSwitch.ToLower()) != -1)
						fileName = cleanedString.Substring(fileNameSwitch.Length);
					if (cleanedString.ToLower().IndexOf( fileNameSwitch2.ToLower()) != -1)
						fileName2 = cleanedString.Substring(fileNameSwitch2.Length);
					if (cleanedString.ToLower().IndexOf( MethodIdSwitch.ToLower()) != -1)
					{
						// A non-numeric MethodId shows an error and ends Main before the service
						// is started.
						if (!int.TryParse(cleanedString.Substring(MethodIdSwitch.Length), out iFunction))
						{
							MessageBoxEx.Show("Передан неверный идентификатор метода (" +
								 cleanedString.Substring(MethodIdSwitch.Length) +
								 "). Работа приложения будет завершена",
								 "Неверный индикатор метода");
							return;
						}
					}
					// These flag switches take no value; their presence alone sets the flag.
					if (cleanedString.ToLower().IndexOf( ForceAttachedSwitch.ToLower()) != -1)
					{
						bForceAttachedSignature = true;
					}
					if (cleanedString.ToLower().IndexOf( ForceBase64Switch.ToLower()) != -1)
					{
						bForceBase64 = true;
					}
					if (cleanedString.ToLower().IndexOf( BlockAttachedCheckboxSwitch.ToLower()) != -1)
					{
						bBlockAttachedCheckbox = true;
					}
					if (cleanedString.ToLower().IndexOf( ThrowExceptionsSwitch.ToLower()) != -1)
					{
						bThrowExceptions = true;
					}
					if (cleanedString.ToLower().IndexOf( IgnoreExtensionSwitch.ToLower()) != -1)
					{
						bIgnoreExtension = true;
					}
					// MethodName takes a command name instead of a number, matched ignoring case.
					// An unknown name makes Enum.Parse throw, and the outer catch reports it. A
					// later MethodId or MethodName argument overrides an earlier one.
					if (cleanedString.ToLower().IndexOf(MethodNameSwitch.ToLower()) != -1)
					{
						Type enumType = typeof(ContextMenuHandler.Command);
						ContextMenuHandler.Command startCommand =
							(ContextMenuHandler.Command)Enum.Parse(enumType, cleanedString.Substring(MethodNameSwitch.Length), true);
						iFunction = iStartingNumber + (int)startCommand;
					}
				}
                }

                // The service is started for every remaining operation, including those that end
                // just below.
                StartService(newConfiguration);

                // Without a profile folder only Settings may run; any other id ends silently,
                // before the loading thread starts.
                if (newConfiguration.ProfileFolder == "" && iFunction != (iStartingNumber + (int)ContextMenuHandler.Command.Settings))
                {
                    return;
                }
                // After this point every exit path, including the outer catch, calls
                // LoadFormHandler.StopThread.
                LoadFormHandler.StartThread();

                // Loads the profile list with -1 as the type argument before any form is built.
                newProfileList.GetProfileListByType(-1);

                // All three forms are built up front from the same file names and flags, though at
                // most one of them is shown.
                SignForm newSignForm = new SignForm(fileName, fileName2, bBlockAttachedCheckbox, bThrowExceptions);
                EncryptionForm newEncryptForm = new EncryptionForm(fileName, fileName2, bThrowExceptions);
                DecryptionForm newDecryptForm = new DecryptionForm(fileName, fileName2, bThrowExceptions);
                // Email variants are mapped to their plain operation and flagged, so the result
                // can be handed to a relaunched process once the form closes. SignEmail maps to
                // the base id itself, which the next check treats as signing.
                bool returnToMailing = false;
                if (iFunction == (iStartingNumber + (int)ContextMenuHandler.Command.SignEmail))
                {
                    iFunction = iStartingNumber;
                    returnToMailing = true;
                }
                else
                if (iFunction == (iStartingNumber + (int)ContextMenuHandler.Command.EncryptEmail))
                {
                    iFunction = iStartingNumber + (int)ContextMenuHandler.Command.Encrypt;
                    returnToMailing = true;
                }
                else
                if (iFunction == (iStartingNumber + (int)ContextMenuHandler.Command.SignEncryptEmail))
                {
                    iFunction = iStartingNumber + (int)ContextMenuHandler.Command.SignAndEncrypt;
                    returnToMailing = true;
                }
                if (iFunction == iStartingNumber) //Sign file with default profile, go to SignForm
                {
                    string strProfileName = "";

					// When the configured default equals one past the last profile index plus
					// Sign, no stored profile is read and an empty name goes to the form; with
					// last index 4 that value is 6. Any other value must name a readable profile,
					// otherwise Main stops with a message.
					if (newConfiguration.DefaultSignProfile != newProfileList.GetLastProfileIndex() + 1 + (int)OperationType.Sign)
					{
						if (!newProfileList.ReadProfileByIndex(newConfiguration.DefaultSignProfile))
						{
							MessageBoxEx.Show("Не удалось прочитать профиль для подписания по-умолчанию с индексом " + 
												newConfiguration.DefaultSignProfile + 
												". Работа приложения будет прервана", 
												"Ошибка чтения профиля");
							LoadFormHandler.StopThread();
							return;
						}
						strProfileName = newProfileList.strProfileName;
					}
                    // Mode 0, with the force flags taken from the command line. A false return
                    // ends Main without showing the form.
                    if (newSignForm.InitializeMaster(strProfileName, 0, false, bForceAttachedSignature, bForceBase64,
                        Convert.ToInt32(newConfiguration.ResultFolderMode)))
                    {
                        Application.Run(newSignForm);
                        LoadFormHandler.StopThread();
                    }
                    else
                    {
                        LoadFormHandler.StopThread();
                        return;
                    }
                    // Mailing happens only when the form reports a result file.
                    if (returnToMailing && newSignForm.strResultFileName != "")
                    {
						string arguments = "/" + sendEmailSwitch;
						// A detached signature must travel with its source file, so both are sent.
						// An attached one already contains the data, so only the result is sent.
						if(!newSignForm.AttachedSignatureWasMade)
						{
							arguments += " " + fileNameSwitch + "\"" + fileName + "\"";
							arguments += " " + fileNameSwitch2 + "\"" + newSignForm.strResultFileName + "\"";
						}
						else
						{
							arguments += " " + fileNameSwitch + "\"" + newSignForm.strResultFileName + "\"";
						}
						try
						{
							// GetStartPath yields this executable, so the child process runs Main
							// again and takes the EmailFiles branch. A Win32Exception from
							// starting it is reported below; other exceptions reach the outer
							// catch.
							StartMailingProcessWithRequiredCredentials(GetStartPath(), arguments);
						}
						catch (Win32Exception ex)	// Ошибка - наиболее вероятная причина - пользователь может не хотеть почтовый клиент вообще
						{
							MessageBoxEx.Show("Не удалось отправить файлы по e-mail. Сообщение об ошибке:\r\n" + ex.Message,
                                                            "Ошибка отправки по электронной почте", MessageBoxButtons.OK, MessageBoxIcon.Error);
						}

                    }
                    LoadFormHandler.StopThread();
                    return;
                }
                else if (iFunction == (iStartingNumber + (int)ContextMenuHandler.Command.Encrypt)) //Encrypt file with chosen profile, go to EncryptionForm
                {
                    string strProfileName = "";

					// Same default-profile logic as signing, but with Encrypt (2) added and the
					// encrypt default read.
					if (newConfiguration.DefaultEncryptProfile != newProfileList.GetLastProfileIndex() + 1 + (int)OperationType.Encrypt)
					{
						if (!newProfileList.ReadProfileByIndex(newConfiguration.DefaultEncryptProfile))
						{
							MessageBoxEx.Show("Не удалось прочитать профиль для шифрования по-умолчанию с индексом " + newConfiguration.DefaultEncryptProfile + ". Работа приложения будет прервана", "Ошибка чтения профиля");
							LoadFormHandler.StopThread();
							return;
						}
						strProfileName = newProfileList.strProfileName;
					}
                    if (newEncryptForm.InitializeMaster(strProfileName, false,
                        Convert.ToInt32(newConfiguration.ResultFolderMode)))
                    {
                        Application.Run(newEncryptForm);
                        LoadFormHandler.StopThread();
                    }
                    else
                    {
                        LoadFormHandler.StopThread();
                        return;
                    }
                    if (returnToMailing && newEncryptForm.strResultFileName != "")
                    {
						string arguments = "/" + sendEmailSwitch;
							// Only the encrypted result is mailed; the source file is not
							// attached.
							arguments += " " + fileNameSwitch + "\"" + newEncryptForm.strResultFileName + "\"";
						try
						{
							StartMailingProcessWithRequiredCredentials(GetStartPath(), arguments);
						}
						catch (Win32Exception ex)	// Ошибка - наиболее вероятная причина - пользователь может не хотеть почтовый клиент вообще
						{
							MessageBoxEx.Show("Не удалось отправить файлы по e-mail. Сообщение об ошибке:\r\n" + ex.Message,
                                                            "Ошибка отправки по электронной почте", MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
                    }
                    LoadFormHandler.StopThread();
                    return;
                }
                else if (iFunction == (iStartingNumber + (int)ContextMenuHandler.Command.Decrypt)) //Decrypt file with chosen profile, go to DecryptionForm
                {
                    string strProfileName = "";

					// Same default-profile logic, with Decrypt (3) added and the decrypt default
					// read.
					if (newConfiguration.DefaultDecryptProfile != newProfileList.GetLastProfileIndex() + 1 + (int)OperationType.Decrypt)
					{
						if (!newProfileList.ReadProfileByIndex(newConfiguration.DefaultDecryptProfile))
						{
							MessageBoxEx.Show("Не удалось прочитать профиль для расшифровывания по-умолчанию с индексом " + newConfiguration.DefaultDecryptProfile + ". Работа приложения будет прервана", "Ошибка чтения профиля");
							LoadFormHandler.StopThread();
							return;
						}
						strProfileName = newProfileList.strProfileName;
					}
                    // bIgnoreExtension reaches only the decryption and verification paths.
                    if (newDecryptForm.InitializeMaster(strProfileName, false,
                        Convert.ToInt32(newConfiguration.ResultFolderMode),
						bIgnoreExtension ))
                    {
                        // Unlike the sign and encrypt branches, the thread is stopped once,
                        // whether or not the form was shown.
                        Application.Run(newDecryptForm);
                    }
                    LoadFormHandler.StopThread();
                    return;
                }
                else if (iFunction == (iStartingNumber + (int)ContextMenuHandler.Command.Verify)) //Verify file
                {
                    VerifyClass verification = new VerifyClass();
                    // fileName2 goes before fileName, and for a .sig opened by association it is
                    // empty. The verify store list is passed by reference, so Verify may replace
                    // the configuration's list.
                    verification.Verify(newConfiguration.CryptoInitString, newConfiguration.PKIInitString, fileName2, fileName, ref newConfiguration.VerifyStoreAddressList, false, bIgnoreExtension);
                    LoadFormHandler.StopThread();
                    return;
                }
				else if (iFunction == (iStartingNumber + (int)ContextMenuHandler.Command.ConvertSignType)) //ConvertSign
				{
					ConvertSignForm convertSignForm = new ConvertSignForm();
					// Conversion uses only the first file name and the crypto init string.
					convertSignForm.Convert(newConfiguration.CryptoInitString, fileName);
					LoadFormHandler.StopThread();
					return;
				}
				else if (iFunction == (iStartingNumber + (int)ContextMenuHandler.Command.DecryptCB)) //Decrypt DCL file
				{
					// Builds the output name from the .dcl name. report.pdf (2).dcl gives
					// report.pdf (2); its extension .pdf (2) contains " (", so everything from the
					// last " (" is removed, leaving report.pdf.
					fileName2 = Path.GetFileNameWithoutExtension(fileName);
					if (Path.GetExtension(fileName2).Contains(" ("))
						fileName2 = fileName2.Remove(fileName2.LastIndexOf(" ("));
					string dirName = Path.GetDirectoryName(fileName);
					string outName = Path.Combine(dirName, fileName2);
					DirectoryInfo dirInfo = new DirectoryInfo(dirName);
					// If the source folder is hidden, the decrypted file goes to the temp folder
					// instead of beside the source.
					if ((dirInfo.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
					{
						outName = Path.Combine(Path.GetTempPath(), fileName2);
					}
					// A separate form gets the computed output path as its second file and true as
					// its third argument, unlike the shared newDecryptForm.
					DecryptionForm dclDecryptForm = new DecryptionForm(fileName, outName, true);
					dclDecryptForm.DecryptDCL();
					LoadFormHandler.StopThread();
					return;
				}
				else if (iFunction == (iStartingNumber + (int)ContextMenuHandler.Command.SignAndEncrypt)) //Sign and encrypt file
                {
                    // The combined operation returns the encrypted file name; a null or empty
                    // result skips mailing.
                    string encryptedFileName = MixedOperations.SignAndEncryptFile(fileName, fileName2, bThrowExceptions);
                    if (returnToMailing && !String.IsNullOrEmpty(encryptedFileName))
                    {
                        string arguments = "/" + sendEmailSwitch;
                        arguments += " " + fileNameSwitch + "\"" + encryptedFileName + "\"";
                        try
                        {
                            StartMailingProcessWithRequiredCredentials(GetStartPath(), arguments);
                        }
                        catch (Win32Exception ex)	// Ошибка - наиболее вероятная причина - пользователь может не хотеть почтовый клиент вообще
                        {
                            MessageBoxEx.Show("Не удалось отправить файлы по e-mail. Сообщение об ошибке:\r\n" + ex.Message,
                                                            "Ошибка отправки по электронной почте", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    LoadFormHandler.StopThread();
                    return;
                }
                else if (iFunction == (iStartingNumber + (int)ContextMenuHandler.Command.DecryptAndVerify)) //Decrypt and verify
                {
                    // Decryption and verification run together with the same exception and
                    // extension flags as the single operations.
                    MixedOperations.DecryptAndVerifyFile(fileName, bThrowExceptions, bIgnoreExtension);
                    LoadFormHandler.StopThread();
                    return;
                }
                else if (iFunction == (iStartingNumber + (int)ContextMenuHandler.Command.AddSign)) //Add sign with chosen profile, go to SignForm
                {
                    string strProfileName = "";

					if (newConfiguration.DefaultSignProfile != newProfileList.GetLastProfileIndex() + 1 + (int)OperationType.Sign)
					{
						if (!newProfileList.ReadProfileByIndex(newConfiguration.DefaultSignProfile))
						{
							MessageBoxEx.Show("Не удалось прочитать профиль для подписания по-умолчанию с индексом " + newConfiguration.DefaultSignProfile + ". Работа приложения будет прервана", "Ошибка чтения профиля");
							LoadFormHandler.StopThread();
							return;
						}
						strProfileName = newProfileList.strProfileName;
					}
                    // Mode 1 with both force flags off. Co-signing below uses mode 2 and plain
                    // signing uses mode 0; the default-profile lookup is the same in all three.
                    if (newSignForm.InitializeMaster(strProfileName, 1, false,
                        false /*Force attached signature*/, false /*Force base64 signature*/,
                        Convert.ToInt32(newConfiguration.ResultFolderMode)))
                    {
                        Application.Run(newSignForm);
                    }
                    LoadFormHandler.StopThread();
                    return;
                }
                else if (iFunction == (iStartingNumber + (int)ContextMenuHandler.Command.CoSign)) //Co-sign with chosen profile, go to SignForm
                {
                    string strProfileName = "";

					if (newConfiguration.DefaultSignProfile != newProfileList.GetLastProfileIndex() + 1 + (int)OperationType.Sign)
					{
						if (!newProfileList.ReadProfileByIndex(newConfiguration.DefaultSignProfile))
						{
							MessageBoxEx.Show("Не удалось прочитать профиль для подписания по-умолчанию с индексом " + newConfiguration.DefaultSignProfile + ". Работа приложения будет прервана", "Ошибка чтения профиля");
							LoadFormHandler.StopThread();
							return;
						}
						strProfileName = newProfileList.strProfileName;
					}
                    if (newSignForm.InitializeMaster(strProfileName, 2, false,
                        false /*Force attached signature*/, false /*Force base64 signature*/,
                        Convert.ToInt32(newConfiguration.ResultFolderMode)))
                    {
                        Application.Run(newSignForm);
                    }
                    LoadFormHandler.StopThread();
                    return;
                }
                else if (iFunction == (iStartingNumber + (int)ContextMenuHandler.Command.Settings)) //Run configurator
                {
                    // Settings opens the configurator; it is the only command allowed when no
                    // profile folder is set.
                    Application.Run(new ContextMenuHandlerConfiguration());
                    LoadFormHandler.StopThread();
                    return;
                }
                else if (iFunction == (iStartingNumber + (int)ContextMenuHandler.Command.DeleteProfile))
                {
                    // The profile tree is filled from the profile folder before the form runs.
                    ProfileDeleteForm profileDeleteForm = new ProfileDeleteForm(newConfiguration.ProfileFolder);
                    profileDeleteForm.FillProfileTree();
                    Application.Run(profileDeleteForm);
                    LoadFormHandler.StopThread();
                    return;
                }
                else //No function with that number has been implemented, show an error
                {
                    // The message includes the raw id, for example -1 when neither a file nor a
                    // method switch set it.
                    MessageBoxEx.Show("Указанный идентификатор метода " + iFunction + " не соответствует какой-либо операции.",
                        "Неверный идентификатор метода", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    LoadFormHandler.StopThread();
                }
            }
            catch(Exception ex)
            {
                // Catches anything thrown above, such as an Enum.Parse failure or a form error,
                // and shows its message.
                MessageBoxEx.Show(ex.Message, "Ошибка");
                LoadFormHandler.StopThread();
            }
        }
        /// <summary>
        /// Launches the given executable with the arguments and returns without waiting; the caller
        /// then finishes its own exit path.
        /// </summary>
        private static void StartMailingProcessWithRequiredCredentials(string strStartPath, string strArgsString)
        {
			Process.Start(new ProcessStartInfo(strStartPath){Arguments = strArgsString});
        }
        private static void StartService(ApplicationConfiguration currentConfiguration)
        {
            // An empty service path means no service is started and nothing is waited for.
            if (currentConfiguration.ServiceFilePath != "")
            {
                Process process = new Process();
                try
                {
                    process.StartInfo.FileName = currentConfiguration.ServiceFilePath;
                    process.Start();
					// Ticks are 100-nanosecond units, so dividing by 10000 gives milliseconds.
					long startMs = DateTime.Now.Ticks/10000;
					int step = 200;
                    // Polls in 200 ms steps. The counter allows 50 attempts and the clock check
                    // below stops after 10000 ms, whichever comes first.
                    for (int i = 0; i<10000; i+=step)
                    {
						EOSPKILib.PKIClass pinger = new EOSPKILib.PKIClass();
                        try
                        {
							// Creates a fresh PKI object for each attempt and appends a client id
							// to the configured init string. A successful Init means the service
							// answers.
							pinger.Init(currentConfiguration.PKIInitString	+ "CLIENT_ID=\"pki_pinger\";");
                            break;
                        }
                        catch(COMException)
                        {
							// Once 10 seconds have passed the loop ends quietly, and the caller
							// continues whether or not the service answered.
							if (DateTime.Now.Ticks/10000-startMs > 10000)
							{
								break;
							}
							System.Threading.Thread.Sleep(step);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures to start the service process, or errors other than COMException,
                    // show a message and stop the loading thread.
                    MessageBoxEx.Show("Сообщение об ошибке:\r\n" + ex.Message, "Ошибка запуска исполняемого файла EosCryptoSvc.exe");
                    LoadFormHandler.StopThread();
                }
            }
        }
        /// <summary>
        /// Reverses RegisterObject: removes the marker under EOSExtension, then the ProgID and
        /// CLSID entries of both classes in the classes root and, if present, in its Wow6432Node
        /// view. Errors show a message instead of propagating.
        /// </summary>
        private static void UnregisterObject(bool throwOnError)
        {
            try
            {
                using (var key = Registry.ClassesRoot)
                {
                    // The helper creates EOSExtension when absent, and DeleteSubKey with false
                    // ignores a missing child, so unregistering on a clean system does not throw
                    // here.
                    using (var eosExtKey = CreateSubKey(key, "EOSExtension"))
                    {
                        eosExtKey.DeleteSubKey("ObreTor.ContextMenuHandler", false);
                    }
                    var clsid = "{42C079D1-AFEB-47a7-817D-F79BAF64FDB9}";
                    RemoveCOMInformation(key, clsid, "ObreTor.ContextMenuHandler");
                    // Wow6432Node is the 32-bit registry view on 64-bit Windows; where it is
                    // absent, only the main view is cleaned.
                    var key64 = key.OpenSubKey("Wow6432Node");
                    if (key64 != null)
                    {
                        RemoveCOMInformation(key64, clsid, "ObreTor.ContextMenuHandler");
                    }
                    clsid = "{C16D3D53-BA37-4e2d-9DA2-55A9DEC71749}";
                    RemoveCOMInformation(key, clsid, "ObreTor.ProfileMetadata");
                    if (key64 != null)
                    {
                        RemoveCOMInformation(key64, clsid, "ObreTor.ProfileMetadata");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Произошла ошибка при удалении приложения. Сообщение об ошибке:\r\n" + ex.Message, "Ошибка при удалении приложения", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        private static void RegisterObject()
        {
            try
            {
                // Reads the assembly identity of ObreTor.exe in the startup folder to get its
                // version and public key token.
                var asm = AssemblyName.GetAssemblyName(Path.Combine(Application.StartupPath, "ObreTor.exe"));
                var convertedNumber = new StringBuilder();
                var publicKeyNumberArray = asm.GetPublicKeyToken();
                // Each token byte becomes two lowercase hex digits; bytes 0xB7 and 0x7A give b77a.
                for (var i = 0; i < publicKeyNumberArray.Length; ++i)
                {
                    convertedNumber.AppendFormat("{0:x2}", publicKeyNumberArray[i]);
                }
                var publicKeyToken = convertedNumber.ToString();
                // An unsigned assembly yields an empty token, which is written as null in the
                // Assembly value.
                if (String.IsNullOrEmpty(publicKeyToken))
                {
                    publicKeyToken = "null";
                }
                // Both classes get the same implemented category, runtime version and file; only
                // the CLSID and ProgID differ.
                InnerRegisterObject("ObreTor", "42C079D1-AFEB-47a7-817D-F79BAF64FDB9", "62C8FE65-4EBB-45e7-B440-6E39B2CDBF29", "ObreTor.ContextMenuHandler", publicKeyToken, asm.Version.ToString(), "v4.0.30319", "ObreTor.exe");
                InnerRegisterObject("ObreTor", "C16D3D53-BA37-4e2d-9DA2-55A9DEC71749", "62C8FE65-4EBB-45e7-B440-6E39B2CDBF29", "ObreTor.ProfileMetadata", publicKeyToken, asm.Version.ToString(), "v4.0.30319", "ObreTor.exe");
                using (var key = Registry.ClassesRoot)
                {
                    using (var eosExtKey = CreateSubKey(key, "EOSExtension"))
                    {
                        // The empty ProgID key under EOSExtension acts as a marker, and
                        // UnregisterObject removes it again.
                        eosExtKey.CreateSubKey("ObreTor.ContextMenuHandler");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Произошла ошибка при регистрации приложения. Сообщение об ошибке:\r\n" + ex.Message, "Ошибка при регистрации приложения", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Deletes the ProgID tree and the CLSID\{clsid} tree under the given classes key. A
        /// missing tree raises ArgumentException, and that and access denials are ignored, so a
        /// repeated or partial unregistration continues.
        /// </summary>
        private static void RemoveCOMInformation(RegistryKey classesKey, string clsid, string ProgId)
        {
            using (var clsIdKey = classesKey.OpenSubKey("CLSID", true))
            {
                try
                {
                    classesKey.DeleteSubKeyTree(ProgId);
                }
                catch (ArgumentException)
                {
                }
                catch(UnauthorizedAccessException)
                {
                }
                try
                {
                    clsIdKey.DeleteSubKeyTree(clsid);
                }
                catch (ArgumentException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }
        /// <summary>
        /// Opens a child key for writing and creates it when absent, so registration works on both
        /// fresh and existing keys.
        /// </summary>
        private static RegistryKey CreateSubKey(RegistryKey parent, string name)
        {
            var key = parent.OpenSubKey(name, true);
            return key ?? parent.CreateSubKey(name);
        }
        /// <summary>
        /// Writes the ProgID key with its CLSID pointer, then the full CLSID registration. It does
        /// this once under the classes root and again under Wow6432Node when that key exists.
        /// </summary>
        private static void InnerRegisterObject(string assemblyName, string CLSID, string ImpCateg, string ProgId, string publicKeyToken, string version, string runTimeVersion, string fileName)
        {
            using (RegistryKey key = Registry.ClassesRoot)
            {
                using (RegistryKey progIDKey = CreateSubKey(key, ProgId))
                {
                    progIDKey.SetValue(String.Empty, ProgId);
                    using (RegistryKey clsId = CreateSubKey(progIDKey, "CLSID"))
                    {
                        // The doubled braces in the format string produce literal braces around
                        // the GUID; GetStartPath reads this value back.
                        clsId.SetValue(String.Empty, String.Format("{{{0}}}", CLSID));
                    }
                }
                SetCOMInformation(assemblyName, CLSID, ImpCateg, ProgId, publicKeyToken, version, runTimeVersion, fileName, key);
                using (RegistryKey key64 = key.OpenSubKey("Wow6432Node", true))
                {
                    // Without a 32-bit view the method stops after the main registration.
                    if (key64 == null)
                        return;
                    using (RegistryKey progIDKey64 = key64.CreateSubKey(ProgId))
                    {
                        progIDKey64.SetValue(string.Empty, ProgId);
                        using (RegistryKey clsId = CreateSubKey(progIDKey64, "CLSID"))
                        {
                            clsId.SetValue(String.Empty, String.Format("{{{0}}}", CLSID));
                        }
                        SetCOMInformation(assemblyName, CLSID, ImpCateg, ProgId, publicKeyToken, version, runTimeVersion, fileName, key64);
                    }
                }
            }
        }
        private static void SetCOMInformation(string assemblyName, string CLSID, string ImpCateg, string ProgId, string publicKeyToken, string version, string runTimeVersion, string fileName, RegistryKey classesKey)
        {
            using (RegistryKey clsidKey = CreateSubKey(classesKey, "CLSID"))
            {
                using (RegistryKey thisAppCLSIDKey = CreateSubKey(clsidKey, String.Format("{{{0}}}", CLSID)))
                {
                    thisAppCLSIDKey.SetValue(String.Empty, ProgId);
                    string filePath = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), fileName);
                    using (RegistryKey serverInproc = CreateSubKey(thisAppCLSIDKey, "InprocServer32"))
                    {
                        // Naming mscoree.dll as the in-process server hands activation to the .NET
                        // runtime, which loads the class named by Class from the Assembly and
                        // CodeBase values.
                        serverInproc.SetValue(String.Empty, "mscoree.dll");
                        serverInproc.SetValue("ThreadingModel", "Both");
                        serverInproc.SetValue("Class", ProgId);
                        // GetStartPath strips this file URL back to a plain path.
                        serverInproc.SetValue("CodeBase", "file:///" + filePath);
                        serverInproc.SetValue("Assembly", String.Format("{0}, Version={1}, Culture=neutral, PublicKeyToken={2}", assemblyName, version, publicKeyToken));
                        serverInproc.SetValue("RuntimeVersion", runTimeVersion);
                        // The same values are repeated under a subkey named after the version
                        // string.
                        using (RegistryKey versionKey = CreateSubKey(serverInproc, version))
                        {
                            versionKey.SetValue("Class", ProgId);
                            versionKey.SetValue("CodeBase", "file:///" + filePath);
                            versionKey.SetValue("Assembly", String.Format("{0}, Version={1}, Culture=neutral, PublicKeyToken={2}", assemblyName, version, publicKeyToken));
                            versionKey.SetValue("RuntimeVersion", runTimeVersion);
                        }
                    }

                    using (RegistryKey progIDKey = CreateSubKey(thisAppCLSIDKey, "ProgId"))
                    {
                        progIDKey.SetValue(String.Empty, ProgId);
                    }
                    using (RegistryKey implCategoriesKey = CreateSubKey(thisAppCLSIDKey, "Implemented Categories"))
                    {
                        // The category subkey only has to exist, so it is closed right after being
                        // created.
                        implCategoriesKey.CreateSubKey(String.Format("{{{0}}}", ImpCateg)).Close();
                    }
                }
            }
        }
    }
}
