/*
 * Finds the output folder a profile stores for its type (signing, encryption or decryption) and
 * puts it into a text box. A missing folder is repaired by creating it or by letting the user pick
 * another one. LoadResultFilesFolder reads the folder through the type switch and checks it on
 * disk only for a profile that has both a name and a type. When the user picks a replacement or
 * clears the folder, the value is stored back into the profile and the profile is written. The
 * folder and file dialogs are shown modally over the owner window given to the constructor.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace ObreTor
{
    class ProfileFolderLoader
    {
        /// <summary>
        /// Window passed to ShowDialog by both pickers, so each dialog is modal to it.
        /// </summary>
        private IWin32Window owner;
        public ProfileFolderLoader(IWin32Window owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Returns null for an unknown profile type, and the caller's null check depends on that.
        /// </summary>
        private string AcquireFolderFromProfileByType(ProfileConfiguration currentProfile)
        {
            // The switch matches on the integer type value, so -1 or any value not listed here
            // falls through to default and yields null.
            switch (currentProfile.iProfileType)
            {
                case (int)ProfileConfiguration.ProfileTypes.SignProfile: //Профиль подписания
                    {
                        return currentProfile.signatureParams.strSignatureFolder;
                    }
                case (int)ProfileConfiguration.ProfileTypes.EncryptProfile: //Профиль шифрования
                    {
                        return currentProfile.encryptionParams.strEncryptedContainerFolder;
                    }
                case (int)ProfileConfiguration.ProfileTypes.DecryptProfile: //Профиль расшифровывания
                    {
                        return currentProfile.decryptionParams.strDecryptedFilesFolder;
                    }
                default:
                    {
                        break;
                    }
            }
            return null;
        }

        /// <summary>
        /// Uses the same type-to-field mapping as the read switch above; a type not listed here
        /// leaves the profile unchanged.
        /// </summary>
        private void SetFolderToProfileByType(ref ProfileConfiguration currentProfile, string strNewValue)
        {
            switch (currentProfile.iProfileType)
            {
                case (int)ProfileConfiguration.ProfileTypes.SignProfile: //Профиль подписания
                    {
                        currentProfile.signatureParams.strSignatureFolder = strNewValue;
                        break;
                    }
                case (int)ProfileConfiguration.ProfileTypes.EncryptProfile: //Профиль шифрования
                    {
                        currentProfile.encryptionParams.strEncryptedContainerFolder = strNewValue;
                        break;
                    }
                case (int)ProfileConfiguration.ProfileTypes.DecryptProfile: //Профиль расшифровывания
                    {
                        currentProfile.decryptionParams.strDecryptedFilesFolder = strNewValue;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            return;
        }

        public void LoadResultFilesFolder(ref ProfileConfiguration currentProfile,
                                   ref System.Windows.Forms.TextBox folderTextBox,
                                   string strTypeOfData)
        {
            // If this returns an empty string, every branch below is skipped and the text box
            // keeps the text it already had.
            string strFolder = AcquireFolderFromProfileByType(currentProfile);

            // null passes this check. For a profile with no name or type it leads to the branch
            // below, which sets the text box to empty.
            if (strFolder != "")
            {
                // Only a saved profile, with both a name and a type, gets the folder checks and
                // can be rewritten to disk.
                if ((currentProfile.strProfileName != "") && (currentProfile.iProfileType != -1))
                {
                    // переопрделение каталога с подписанными файлами
                    bool bShowSaveForm = false;
                    // An existing folder goes straight into the text box and the profile is not
                    // written again.
                    if (!Directory.Exists(strFolder))
                    {
                        DialogResult dr = MessageBoxEx.Show("Папка для сохранения " + strTypeOfData + ", указанная в профиле не найдена." +
                                                       "\r\nХотите ли вы, чтобы мастер попробовал создать данную папку?.",
                                                       "Ошибка параметров профиля",
                                                       MessageBoxButtons.YesNo);
                        // Choosing No skips the creation attempt and goes directly to the folder
                        // picker.
                        if (dr == DialogResult.Yes)
                        {
                            bool bInvalidPathCharacter = false;
                            // Invalid characters are checked before CreateDirectory, so the user
                            // gets a specific message. That path then opens the folder picker.
                            char[] invalidPathChars = Path.GetInvalidPathChars();
                            foreach (char c in invalidPathChars)
                            {
                                if (strFolder.IndexOf(c) != -1)
                                {
                                    bInvalidPathCharacter = true;
                                    break;
                                }
                            }

                            if (bInvalidPathCharacter)
                            {
                                MessageBoxEx.Show("Путь к папке для сохранения " + strTypeOfData + " содержит недопустимые символы!" +
                                               " Пожалуйста, выберите папку для сохранения " + strTypeOfData + " вручную",
                                                "Ошибка параметров профиля");
                                bShowSaveForm = true;
                            }
                            else
                            {
                                try
                                {
                                    // CreateDirectory also creates any missing parent folders, so
                                    // a nested path such as C:\a\b\c is made in one call. On
                                    // success the profile is not rewritten, because its stored
                                    // path has not changed.
                                    Directory.CreateDirectory(strFolder);
                                    folderTextBox.Text = strFolder;
                                }
                                catch
                                {
                                    MessageBoxEx.Show("Не удалось создать папку в автоматическом режиме!" +
                                                " Пожалуйста, выберите папку для сохранения " + strTypeOfData + " вручную",
                                                "Ошибка параметров профиля");
                                    // Any exception from CreateDirectory, such as an access or
                                    // path-length error, is handled the same way: the user is sent
                                    // to the picker.
                                    bShowSaveForm = true;
                                }
                            }
                        }
                        else
                        {
                            MessageBoxEx.Show("Пожалуйста, выберите папку для сохранения " + strTypeOfData + " вручную.",
                                            "Ошибка параметров профиля");
                            bShowSaveForm = true;
                        }

                        if (bShowSaveForm)
                        {
                            string strNewFolder = "";
                            // The dialog starts from the text box's current text, not from the
                            // missing profile folder. The text box changes only after the dialog
                            // returns.
                            if (!SelectFileFolder("Выберите папку для сохранения полученных " + strTypeOfData + ":",
                                                folderTextBox.Text, out strNewFolder))
                            {
                                MessageBoxEx.Show("Не выбрана новая папка для сохранения файлов " + strTypeOfData + ". Параметр будет сброшен",
                                               "Ошибка параметров профиля");
                                // Cancelling clears the box, and the empty value is then saved as
                                // the profile's folder.
                                folderTextBox.Text = "";
                            }
                            else
                            {
                                folderTextBox.Text = strNewFolder;
                            }

                            // Both a newly chosen folder and an empty one (after the dialog was
                            // cancelled) are stored back into the profile and written, so the
                            // profile drops the missing folder.
                            switch (currentProfile.iProfileType)
                            {
                                // Copies the text box value into the field that matches the
                                // profile type, using the same mapping as
                                // SetFolderToProfileByType.
                                case (int)ProfileConfiguration.ProfileTypes.SignProfile: //Если это был профиль подписания
                                    {
                                        currentProfile.signatureParams.strSignatureFolder = folderTextBox.Text; 
                                        break;
                                    }
                                case (int)ProfileConfiguration.ProfileTypes.EncryptProfile: //Профиль шифрования
                                    {
                                        currentProfile.encryptionParams.strEncryptedContainerFolder = folderTextBox.Text;
                                        break;
                                    }
                                case (int)ProfileConfiguration.ProfileTypes.DecryptProfile: //Профиль расшифровывания
                                    {
                                        currentProfile.decryptionParams.strDecryptedFilesFolder = folderTextBox.Text;
                                        break;
                                    }
                                default:
                                    {
                                        break;
                                    }
                            }

                            // The in-memory profile and the text box already hold the new value,
                            // so they keep it even when this write fails.
                            if (!currentProfile.WriteProfile())
                            {
                                MessageBoxEx.Show("Не удалось скорректировать параметры профиля",
                                               "Ошибка параметров профиля");
                                return;
                            }
                        }
                    }
                    else
                    {
                        folderTextBox.Text = strFolder;
                        return;
                    }
                }
                else
                {
                    // Reached for a profile that lacks a name or a type. A non-null folder is
                    // shown without any disk check, and null from an unknown type clears the box.
                    if (strFolder != null)
                    {
                        folderTextBox.Text = strFolder;
                        return;
                    }
                    folderTextBox.Text = "";
                }
            }
        }

        /// <summary>
        /// Returns true only when the user confirms the dialog; after a cancel, strFileFolder stays
        /// empty. The new-folder button lets the user create a destination from inside the dialog.
        /// </summary>
        public bool SelectFileFolder(string strDialogDescription, string strPreviousFileFolder, out string strFileFolder)
        {
            strFileFolder = "";
            FolderBrowserDialog folderDialog = new FolderBrowserDialog();
            folderDialog.Description = strDialogDescription;
            folderDialog.ShowNewFolderButton = true;
            // An empty previous folder leaves SelectedPath at the dialog's default starting point.
            if (strPreviousFileFolder != "")
            {
                folderDialog.SelectedPath = strPreviousFileFolder;
            }

            if (folderDialog.ShowDialog(owner) == DialogResult.OK)
            {
                strFileFolder = folderDialog.SelectedPath;
                // The path is read before Dispose, and the dialog is disposed on both the OK and
                // the cancel exit.
                folderDialog.Dispose();
                return true;
            }

            folderDialog.Dispose();
            return false;
        }

        /// <summary>
        /// Splits the chosen path. Example: "C:\out\a.sig" gives folder "C:\out" and name "a.sig".
        /// </summary>
        public bool SelectFileName(string strDialogTitle,
                                     string strPreviousFileFolder,
                                     out string strFileFolder, out string strFileName)
        {
            // Both out values remain empty when the dialog is cancelled.
            strFileFolder = "";
            strFileName = "";
            SaveFileDialog saveDialog = new SaveFileDialog();
            saveDialog.Title = strDialogTitle;
            if (strPreviousFileFolder != "")
            {
                // InitialDirectory is set only for a non-empty previous folder; otherwise the
                // dialog chooses its own starting directory.
                saveDialog.InitialDirectory = strPreviousFileFolder;
            }

            if (saveDialog.ShowDialog(owner) == DialogResult.OK)
            {
                strFileName = Path.GetFileName(saveDialog.FileName);
                // For a file in a drive root, GetDirectoryName keeps the trailing separator.
                // Example: "C:\a.sig" gives folder "C:\" and name "a.sig".
                strFileFolder = Path.GetDirectoryName(saveDialog.FileName);
                saveDialog.Dispose();
                return true;
            }

            // Dispose also runs on the cancel path, before false is returned.
            saveDialog.Dispose();
            return false;
        }
    }
}
