using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace ObreTor
{
    /// <summary>
    /// Класс предоставляет интерфейс для выполнения расширенных операций, требующих последовательного запуска нескольких основных алгоритмов мастеров
    /// </summary>
    public class MixedOperations
    {
        /// <summary>
        /// Подписывает и шифрует файл без интервенций пользователя(прохождения через мастера) с полностью автоматическим режимом работы мастеров
        /// </summary>
        /// <param name="strFileName">Полный путь к файлу, который необходимо подписать и зашифровать</param>
        /// <param name="strResultFileName">Полный путь к результирующему файлу. Пустая строка - результирующий файл определяется настройками приложения</param>
        /// <param name="bThrowOuterExceptions">Если неразрешенное исключение случилось в коде самого мастера, то следует ли бросать это исключение дальше или обрабатывать самостоятельно</param>
        /// <returns>Возвращает полный путь к сформированному выходному файлу. Если результат пустая строка - произошла ошибка</returns>
        public static string SignAndEncryptFile(string strFileName, string strResultFileName, bool bThrowOuterExceptions)
        {
            // Settings and profiles are re-read on every call, so profile edits apply to the next
            // run.
            ApplicationConfiguration ApplConfig = new ApplicationConfiguration();
            ProfileConfiguration ProfConfig = new ProfileConfiguration(ApplConfig.ProfileFolder);

            // Stays empty on every early return; set only after the encryption master has
            // initialised.
            string strResultFile = "";

            //читаем профиль подписывания по-умолчанию
            string strProfileNameForSign = "";
            // A failed read is tolerated only when the default index equals the last profile index
            // plus 2, the slot for remembered signing settings. With last index 4 only 6 is
            // accepted, and "новый профиль" is passed on as the name.
            if (!ProfConfig.ReadProfileByIndex(ApplConfig.DefaultSignProfile))
            {
                //читаем профиль запомнившегося для этих операций параметров подписывания
                if (ApplConfig.DefaultSignProfile != ProfConfig.GetLastProfileIndex() + 1 + (int)Program.OperationType.Sign)
                {
                    if (bThrowOuterExceptions)
                    {
                        throw new ApplicationException("Не удалось прочитать параметры профиля для подписания по-умолчанию!");
                    }

                    MessageBoxEx.Show("Не удалось прочитать параметры профиля для подписания по-умолчанию!", "Ошибка операции подписания и шифрования файла", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return "";
                }
                strProfileNameForSign = "новый профиль";
            }
            else
            {
                strProfileNameForSign = ProfConfig.strProfileName;
            }

            //создаем мастер подписания
            SignForm MasterForSign = new SignForm(strFileName, "", false, bThrowOuterExceptions);

            //инициализация
            //полный режим работы
            if (MasterForSign.InitializeMaster(strProfileNameForSign, 0, true, true, false, (int)ApplicationConfiguration.ResultFolderModes.SaveToProfile))
            {
                // на вопрос о создании папки сказали нет
                if (MasterForSign.strResultFileName == "")
                {
                    // An empty result name means the master produced nothing (e.g. folder creation
                    // was declined). This returns "" with no message and no exception, even when
                    // bThrowOuterExceptions is set.
                    return "";
                }

                //готовим переменные для реализации пути для подписи

                string strResultFolderForSignFile;
                // Mode 0 puts the intermediate signature in the temp folder; any other mode puts
                // it beside the source file.
                if (ApplConfig.ResultFolderMode == ApplicationConfiguration.ResultFolderModes.SaveToProfile)
                {
                    strResultFolderForSignFile = System.IO.Path.GetTempPath();
                }
                else
                {
                    // Folder part with its trailing backslash, e.g. "C:\a\b.txt" gives "C:\a\".
                    // With no backslash the index is -1 + 1 = 0, so the folder is empty.
                    strResultFolderForSignFile = strFileName.Substring(0, strFileName.LastIndexOf("\\") + 1);
                }

                //имя файла для подписи
                string strFileNameForSign = "";
                // Name after the last backslash, e.g. "b.txt" (or "b" for a name without a dot).
                strFileNameForSign = strFileName.Substring(strFileName.LastIndexOf("\\") + 1);

                //расширение файла подписи
                string strSignFileExtension = "";
                if (MasterForSign.strResultFileName.LastIndexOf(".") != -1)
                {
                    // Extension of the master's output including the dot, e.g. ".sig" for
                    // "D:\out\b.txt.sig", giving "C:\a\b.txt.sig".
                    strSignFileExtension = MasterForSign.strResultFileName.Substring(MasterForSign.strResultFileName.LastIndexOf("."));
                }

                //формируем имя файла подписи
                string strPathForSign = strResultFolderForSignFile + strFileNameForSign + strSignFileExtension;

                // Moves the master's signature to the chosen folder. File.Copy without overwrite
                // throws when the target exists, so the old file is removed first.
                try
                {
                    //удаляем файл, который могли сформироваться непосредственно перед этим вызовом
                    if (File.Exists(strPathForSign))
                    {
                        File.Delete(strPathForSign);
                    }

                    //копируем файл подписи
                    File.Copy(MasterForSign.strResultFileName, strPathForSign);

                    //удаляем файл, в которые ранее был сформирован файл подписи мастером
                    File.Delete(MasterForSign.strResultFileName);
                }
                catch (Exception ex)
                {
                    // Here the message is shown even when the exception is then rethrown.
                    MessageBoxEx.Show("Произошла ошибка при проведении файловых операций. Сообщение об ошибке: " + ex.Message + ". Работа мастера будет прекращена", "Ошибка файловых операций");

                    if (bThrowOuterExceptions)
                    {
                        throw new ApplicationException("Произошла ошибка при проведении файловых операций. Сообщение об ошибке: " + ex.Message + ". Работа мастера будет прекращена", ex);
                    }

                    return "";
                }

                //запускаем модальное окно загрузки
                LoadFormHandler.StartThread();

                //читаем профиль шифрования по-умолчанию
                string strProfileNameForEncrypt = "";
                // Same rule as for signing, but the tolerated index is last profile index plus 3.
                // Failure messages go through MessageBoxEx, which pauses the loading indicator.
                if (!ProfConfig.ReadProfileByIndex(ApplConfig.DefaultEncryptProfile))
                {
                    //читаем профиль запомнившегося для этих операций параметров шифрования
                    if (ApplConfig.DefaultEncryptProfile != ProfConfig.GetLastProfileIndex() + 1 + (int)Program.OperationType.Encrypt)
                    {
                        if (bThrowOuterExceptions)
                        {
                            throw new ApplicationException("Не удалось прочитать параметры профиля для шифрования по-умолчанию!");
                        }

                        MessageBoxEx.Show("Не удалось прочитать параметры профиля для шифрования по-умолчанию!", "Ошибка операции подписания и шифрования файла", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return "";
                    }
                    strProfileNameForEncrypt = "новый профиль";
                }
                else
                {
                    strProfileNameForEncrypt = ProfConfig.strProfileName;
                }

                //создаем мастер шифрования
                EncryptionForm MasterForEnc = new EncryptionForm(strPathForSign, strResultFileName, bThrowOuterExceptions);

                //инициализация
                if (MasterForEnc.InitializeMaster(strProfileNameForEncrypt, false, (int)ApplConfig.ResultFolderMode))
                {
                    //запускаем модально
                    MasterForEnc.ShowDialog();

                    // With no caller-supplied path, the name the encryption master chose is
                    // returned.
                    if (strResultFileName == "")
                    {
                        strResultFile = MasterForEnc.strResultFileName;
                    }
                    else
                    {
                        // A caller-supplied path is returned as given.
                        strResultFile = strResultFileName;
                    }
                }
                else
                {
                    if (bThrowOuterExceptions)
                    {
                        throw new ApplicationException("Не удалось инициализировать мастер шифрования!");
                    }
                    return "";
                }

                // The intermediate signature was only input for encryption and is removed
                // afterwards.
                try
                {
                    //удалить промежуточный файл подписи
                    if (File.Exists(strPathForSign))
                    {
                        File.Delete(strPathForSign);
                    }
                }
                catch (Exception ex)
                {
                    {
                        // Unlike the earlier file-operation handler, this throws without showing a
                        // message first.
                        if (bThrowOuterExceptions)
                        {
                            throw new ApplicationException("Произошла ошибка при проведении файловых операций. Сообщение об ошибке: " + ex.Message + ". Работа мастера будет прекращена", ex);
                        }

                        MessageBoxEx.Show("Произошла ошибка при проведении файловых операций. Сообщение об ошибке: " + ex.Message + ". Работа мастера будет прекращена", "Ошибка файловых операций");
                        return "";
                    }
                }
            }
            else
            {
                // Initialisation failure gives no message here: it either throws or returns "".
                if (bThrowOuterExceptions)
                {
                    throw new ApplicationException("Не удалось инициализировать мастер подписания!");
                }
                return "";
            }
            return strResultFile;
        }

        /// <summary>
        /// Расшифровывает и выполняет проверку подписи для указанного файла без интервенций пользователя(прохождения через мастера) с полностью автоматическим режимом работы мастеров
        /// </summary>
        /// <param name="strFileName">Полный путь к файлу, который необходимо расшифровать и проверить</param>
        /// <param name="bThrowOuterExceptions">Если неразрешенное исключение случилось в коде самого мастера, то следует ли бросать это исключение дальше или обрабатывать самостоятельно</param>
        /// <param name="bIgnoreExtension">Указывает, не следует ли производить проверку расширения входного файла на расшифровывание</param>
        /// <returns>Возвращает True,если расшифровывание и проверка подписи прошли успешно. False - если произошла ошибка</returns>
        public static bool DecryptAndVerifyFile(string strFileName, bool bThrowOuterExceptions, bool bIgnoreExtension)
        {           
            // Fresh configuration per call, as in SignAndEncryptFile.
            ApplicationConfiguration ApplConfig = new ApplicationConfiguration();
            ProfileConfiguration ProfConfig = new ProfileConfiguration(ApplConfig.ProfileFolder);            

            //читаем профиль расшифровывания по-умолчанию
            string strProfileName = "";
            // Tolerated failure index for decryption is last profile index plus 4.
            if (!ProfConfig.ReadProfileByIndex(ApplConfig.DefaultDecryptProfile))
                {
                //читаем профиль запомнившегося для этих операций параметров расшифровывания
                if(ApplConfig.DefaultDecryptProfile != ProfConfig.GetLastProfileIndex() + 1 + (int)Program.OperationType.Decrypt)
                    {
                        if (bThrowOuterExceptions)
                        {
                            throw new ApplicationException("Не удалось прочитать параметры профиля для расщифровывания по-умолчанию!");
                        }

                        MessageBoxEx.Show("Не удалось прочитать параметры профиля для расшифровывания по-умолчанию!", "Ошибка операции расшифровывания и проверки подписи", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                strProfileName = "новый профиль";
                }
            else
            {
                strProfileName = ProfConfig.strProfileName; 
            }
           
            // создаем мастер расшифровывания
            DecryptionForm MasterForDecr = new DecryptionForm(strFileName, "", bThrowOuterExceptions);

            //инициализация
            if (MasterForDecr.InitializeMaster(strProfileName, true, (int)ApplicationConfiguration.ResultFolderModes.SaveToProfile, bIgnoreExtension))
                {
                // или создание папки отказалось, или сам отказался давать имя файла
                if (MasterForDecr.strResultFileName == "")
                {
                    // Empty name means no decrypted file was produced, so verification is skipped.
                    return false;
                }
                
                VerifyClass VerifyObj = new VerifyClass();
                // Only COMException from Verify is handled here; any other exception propagates
                // unchanged.
                try
                {
                    // Copied to a local because Verify takes the list by ref.
                    List<string> verifyStoreAddressList = ApplConfig.VerifyStoreAddressList;
                    if (VerifyObj.Verify(ApplConfig.CryptoInitString, ApplConfig.PKIInitString, MasterForDecr.strResultFileName,
                                         "attached", ref verifyStoreAddressList, true, bIgnoreExtension))
                    {
                        //удалить файл в котором сформировался мастером расшифровывания 
                        System.IO.File.Delete(MasterForDecr.strResultFileName);
                    }
                    else
                    {
                        // The check could not be done: the decrypted file is removed and failure returned.
                        System.IO.File.Delete(MasterForDecr.strResultFileName);
                        return false;
                    }
                }
                catch(System.Runtime.InteropServices.COMException ex)
                {
                    // The message is shown and the decrypted file removed before any rethrow.
                    MessageBoxEx.Show(ex.Message, "Ошибка проверки подписи", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    
                    //удалить файл, в котором сформировался мастером расшифровывания 
                    System.IO.File.Delete(MasterForDecr.strResultFileName);

                    if (bThrowOuterExceptions)
                    {                        
                        throw new ApplicationException("Ошибка проверки подписи", ex);
                    }
                    return false;
                }
                // Reached when Verify returned true.
                return true;
                }
                else
                {
                    // Initialisation failure shows no message: it either throws or returns false.
                    if (bThrowOuterExceptions)
                    {
                        throw new ApplicationException("Не удалось инициализировать мастер расшифровывания!");
                    }
                    return false;
                }
        }
    }
}
