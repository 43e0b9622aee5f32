/*
 * Settings dialog that copies a configuration object's values into tabbed controls. It lets the
 * user edit paths, log mode, remote, timestamp and OCSP options and the default profile for each
 * operation, then writes them back and saves. The constructor fills the three profile combo boxes
 * from a ProfileConfiguration built on the configured profile folder and maps each stored default
 * profile number to a list entry. button4_Click does the reverse mapping by profile name. The
 * "Обзор..." buttons reuse the text boxes' click handlers, and the store-selection button hands a
 * snapshot of the controls to StoreConfigurationForm.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace ObreTor
{
    public partial class ContextMenuHandlerConfiguration : Form
    {
        /// <summary>
        /// Read only in the constructor, where it is still true from this initializer, so the
        /// TopMost branch runs on every construction.
        /// </summary>
        private bool bIsFirstInit = true;
        /// <summary>
        /// Shared by every handler: the constructor reads from it, button4_Click writes into it and
        /// saves it, and storeSelection_Click may swap it for a new instance.
        /// </summary>
        private ApplicationConfiguration currentConfiguration = new ApplicationConfiguration();

        public ContextMenuHandlerConfiguration()
        {
            // Must run first, because every control used below is created here. The profile combo
            // boxes already hold their fixed "новый профиль" item at index 0.
            InitializeComponent();

            profileFolder.Text = currentConfiguration.ProfileFolder;
            serviceFilePathTextBox.Text = currentConfiguration.ServiceFilePath;
            cryptoAxLogFilePathTextBox.Text = currentConfiguration.CryptoAxLogFilePath;
            PKILogFilePathTextBox.Text = currentConfiguration.PKILogFilePath;

            // The log mode and result folder enums map straight to combo indexes, so the order of
            // the designer's items must follow the enum numbering. button4_Click casts the index
            // back the same way.
            logModeComboBox.SelectedIndex = Convert.ToInt32(currentConfiguration.LogMode);
            // Setting Checked raises CheckedChanged only when the value changes from the
            // designer's false. So the address box becomes enabled only for true and otherwise
            // keeps its designer state of disabled.
            enableRemoteMode.Checked = currentConfiguration.EnableRemoteMode;
            remoteServerAddress.Text = currentConfiguration.RemoteServerAddress;
            resultFolderMode.SelectedIndex = Convert.ToInt32(currentConfiguration.ResultFolderMode);
            timeStampServerAddress.Text = currentConfiguration.TimeStampServerAddress;

            // Same pattern as remote mode: the custom init string box starts disabled and is
            // enabled only through CheckedChanged.
            enableCustomInitString.Checked = currentConfiguration.EnableCustomInitString;
            customInitString.Text = currentConfiguration.CustomInitString;


            enableCustomOCSPAddress.Checked = currentConfiguration.EnableCustomOCSPAddress;
            customOCSPAddress.Text = currentConfiguration.CustomOCSPAddress;

            // Profile names are appended after the fixed "новый профиль" item, so list index 0
            // means "no saved default" and saved profiles start at index 1.
            ProfileConfiguration tempProfile = new ProfileConfiguration(currentConfiguration.ProfileFolder);
            List<ProfileConfiguration.ProfileIndex> profileList = new List<ProfileConfiguration.ProfileIndex>();

            // Each call returns the profiles of one type, but only their names go into the combo
            // box, so two profiles with the same name appear as identical entries.
            profileList = tempProfile.GetProfileListByType((int)ProfileConfiguration.ProfileTypes.SignProfile);
            foreach (ProfileConfiguration.ProfileIndex item in profileList)
            {
                signProfileListComboBox.Items.Add(item.strProfileName);
            }

            profileList = tempProfile.GetProfileListByType((int)ProfileConfiguration.ProfileTypes.EncryptProfile);
            foreach (ProfileConfiguration.ProfileIndex item in profileList)
            {
                encryptProfileListComboBox.Items.Add(item.strProfileName);
            }

            profileList = tempProfile.GetProfileListByType((int)ProfileConfiguration.ProfileTypes.DecryptProfile);
            foreach (ProfileConfiguration.ProfileIndex item in profileList)
            {
                decryptProfileListComboBox.Items.Add(item.strProfileName);
            }

            // выставим нужный профиль по умолчанию
            if (currentConfiguration.DefaultSignProfile != tempProfile.GetLastProfileIndex() + 1 + (int)Program.OperationType.Sign)
            {
                // Reached only when the stored number differs from the sentinel
                // GetLastProfileIndex() + 1 + the operation value, which button4_Click stores when
                // "новый профиль" is chosen. For example, with a last index of 4 and an operation
                // value of 1, the sentinel is 6. Any other number is read as a profile index, and
                // the sentinel matches only while the last index is what it was at save time.
                if (!tempProfile.ReadProfileByIndex(currentConfiguration.DefaultSignProfile))
                {
                    // On a read failure the combo box is left with no selection.
                    MessageBoxEx.Show("Не удалось прочитать параметры профиля для подписания по-умолчанию! Попробуйте перезапустить приложение!",
                        "Ошибка чтения списка профилей");
                }
                else
                {
                    // устанавливаем выбранный элемент в списке
                    foreach (var itemString in signProfileListComboBox.Items)
                    {
                        // Matching is by exact, case-sensitive name. The loop does not stop at a
                        // hit, so with duplicate names the last match wins, and no match leaves
                        // nothing selected.
                        if (string.Compare((string)itemString, tempProfile.strProfileName) == 0)
                        {
                            signProfileListComboBox.SelectedItem = itemString;
                        }
                    }
                }
            }
            else
            {
                // The stored number equals the sentinel, so "новый профиль" is selected.
                signProfileListComboBox.SelectedIndex = 0;
            }

            // Encryption and decryption repeat the signing steps with their own operation value,
            // so each operation has a different sentinel number.
            if (currentConfiguration.DefaultEncryptProfile != tempProfile.GetLastProfileIndex() + 1 + (int)Program.OperationType.Encrypt)
            {
                if (!tempProfile.ReadProfileByIndex(currentConfiguration.DefaultEncryptProfile))
                {
                    MessageBoxEx.Show("Не удалось прочитать параметры профиля для шифрования по-умолчанию! Попробуйте перезапустить приложение!",
                        "Ошибка чтения списка профилей");
                }
                else
                {
                    // устанавливаем выбранный элемент в списке
                    foreach (var itemString in encryptProfileListComboBox.Items)
                    {
                        if (string.Compare((string)itemString, tempProfile.strProfileName) == 0)
                        {
                            encryptProfileListComboBox.SelectedItem = itemString;
                        }
                    }
                }
            }
            else
            {
                encryptProfileListComboBox.SelectedIndex = 0;
            }
            if (currentConfiguration.DefaultDecryptProfile != tempProfile.GetLastProfileIndex() + 1 + (int)Program.OperationType.Decrypt)
            {
                if (!tempProfile.ReadProfileByIndex(currentConfiguration.DefaultDecryptProfile))
                {
                    MessageBoxEx.Show("Не удалось прочитать параметры профиля для расшифровывания по-умолчанию! Попробуйте перезапустить приложение!",
                        "Ошибка чтения списка профилей");
                }
                else
                {
                    // устанавливаем выбранный элемент в списке
                    foreach (var itemString in decryptProfileListComboBox.Items)
                    {
                        if (string.Compare((string)itemString, tempProfile.strProfileName) == 0)
                        {
                            decryptProfileListComboBox.SelectedItem = itemString;
                        }
                    }
                }
            }
            else
            {
                decryptProfileListComboBox.SelectedIndex = 0;
            }

            // Called once the controls and profile lists are filled, before the TopMost step.
            LoadFormHandler.StopThread();

            // грязный хак для корректной работы смены режимов
            if (bIsFirstInit)
            {
                // Brings the dialog to the front on first display.
                // ContextMenuHandlerConfiguration_GotFocus clears it again, so the form stays on
                // top only until it first receives focus.
                TopMost = true;
                bIsFirstInit = false;
            }
        }

        private void profileFolder_Click(object sender, EventArgs e)
        {
            // Reached by clicking the read-only box or button8. Only OK replaces the text, so
            // cancelling keeps the previous folder.
            FolderBrowserDialog folderDialog = new FolderBrowserDialog();
            folderDialog.Description = "Выберите папку для сохранения профилей:";
            if (folderDialog.ShowDialog(this) == DialogResult.OK)
            {
                profileFolder.Text = folderDialog.SelectedPath;
            }
        }


        private void serviceFilePathTextBox_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Исполняемые файлы (*.exe)|*.exe";
            openFileDialog.Multiselect = false;
            openFileDialog.Title = "Выберите исполняемый файл криптографического сервиса:";
            openFileDialog.AddExtension = true;
            // Only OK with a non-empty file name changes the path, and the filter limits the
            // choice to .exe files.
            if ((openFileDialog.ShowDialog(this) == DialogResult.OK) && (openFileDialog.FileName != ""))
            {
                serviceFilePathTextBox.Text = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// Picks a save-file name, then proves the file can be created before accepting the path.
        /// </summary>
        private void PKILogFilePathTextBox_Click(object sender, EventArgs e)
        {
            string filePath = GetFileName("Файлы протокола (*.log)|*.log", 
                "Выберите имя файла протокола компонента ПКИ:");

            if (filePath != "")
            {
                try
                {
                    // File.Create creates the file or truncates an existing one to zero length.
                    // Close releases the handle at once so later writers can open the file.
                    System.IO.File.Create(filePath).Close();
                }
                catch (Exception fileExpt)
                {
                    // The message includes the exception text, and the return leaves the box
                    // showing its previous path.
                    MessageBoxEx.Show("Не удалось создать файл с данным именем!\r\nСообщение об ошибке: " + fileExpt.Message + ".",
                        "Ошибка создания файла протокола");
                    return;
                }
                PKILogFilePathTextBox.Text = filePath;
            }
        }

        /// <summary>
        /// Same flow as PKILogFilePathTextBox_Click, for the log file of the cryptography
        /// component.
        /// </summary>
        private void cryptoAxLogFilePathTextBox_Click(object sender, EventArgs e)
        {
            string filePath = GetFileName("Файлы протокола (*.log)|*.log",
                "Выберите имя файла протокола компонента работы с криптографией:");

            if (filePath != "")
            {
                try
                {
                    System.IO.File.Create(filePath).Close();
                }
                catch (Exception fileExpt)
                {
                    MessageBoxEx.Show("Не удалось создать файл с данным именем!\r\nСообщение об ошибке: " + fileExpt.Message + ".", 
                        "Ошибка создания файла протокола");
                    return;
                }
                cryptoAxLogFilePathTextBox.Text = filePath;
            }
        }

        /// <summary>
        /// Returns the chosen path, or "" when the dialog is not confirmed. Callers treat "" as
        /// cancel.
        /// </summary>
        private string GetFileName(string strFilter, string strDialogTitle)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = strFilter;
            saveFileDialog.Title = strDialogTitle;

            saveFileDialog.AddExtension = true;
            saveFileDialog.CreatePrompt = false;
            // Asks before selecting an existing file, which matters because the callers then
            // truncate it with File.Create.
            saveFileDialog.OverwritePrompt = true;

            if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                return saveFileDialog.FileName;
            }

            return "";
        }

        /// <summary>
        /// Keeps the address box editable only while remote mode is checked; the address text is
        /// saved either way.
        /// </summary>
        private void enableRemoteMode_CheckedChanged(object sender, EventArgs e)
        {
            if (enableRemoteMode.Checked)
                remoteServerAddress.Enabled = true;
            else
                remoteServerAddress.Enabled = false;
        }

        /// <summary>
        /// button8, button1, button2 and button3 each forward to the click handler of the text box
        /// beside them, so both controls open the same dialog.
        /// </summary>
        private void button8_Click(object sender, EventArgs e)
        {
            profileFolder_Click(sender, e);
        }

        private void button1_Click(object sender, EventArgs e)
        {
            serviceFilePathTextBox_Click(sender, e);
        }

        private void button2_Click(object sender, EventArgs e)
        {
            cryptoAxLogFilePathTextBox_Click(sender, e);
        }

        private void button3_Click(object sender, EventArgs e)
        {
            PKILogFilePathTextBox_Click(sender, e);
        }

        /// <summary>
        /// Validates, copies every control into currentConfiguration, resolves the three default
        /// profiles and saves. The store lists are checked on currentConfiguration, not on any
        /// control. Either failed check returns before anything is written to the configuration.
        /// </summary>
        private void button4_Click(object sender, EventArgs e)
        {
            // необходимо проверить правильность выбора хранилищ ключей и сертификатов
            if ((currentConfiguration.UserStoreAddressList.Count == 0)
                || (currentConfiguration.VerifyStoreAddressList.Count == 0)
                || (currentConfiguration.EncryptStoreAddressList.Count == 0))
            {
                MessageBoxEx.Show("Не выбрано одно из хранилищ сертификатов! Для продолжения нажмите кнопку \"Настройка адресов хранилищ сертификатов\" и выберите хранилища сертификатов для всех операция из соответствующих списков.",
                    "Ошибка в адресе хранилища");
                return;
            }
            if (profileFolder.Text == "")
            {
                MessageBoxEx.Show("Пожалуйста, выберите папку для сохранения профилей приложения",
                    "Пустое имя папки для сохранения профилей");
                return;
            }

            // From here on, fields are overwritten in memory. An early return below leaves these
            // changes in the object that CurrentConfiguration returns, but they are not saved.
            currentConfiguration.ProfileFolder = profileFolder.Text;
            currentConfiguration.ServiceFilePath = serviceFilePathTextBox.Text;
            currentConfiguration.CryptoAxLogFilePath = cryptoAxLogFilePathTextBox.Text;
            currentConfiguration.PKILogFilePath = PKILogFilePathTextBox.Text;

            currentConfiguration.LogMode =
                (ApplicationConfiguration.LogModes)logModeComboBox.SelectedIndex;
            currentConfiguration.EnableRemoteMode = enableRemoteMode.Checked;
            currentConfiguration.RemoteServerAddress = remoteServerAddress.Text;
            currentConfiguration.ResultFolderMode =
                (ApplicationConfiguration.ResultFolderModes)resultFolderMode.SelectedIndex;
            currentConfiguration.TimeStampServerAddress = timeStampServerAddress.Text;

            currentConfiguration.EnableCustomInitString = enableCustomInitString.Checked;
            currentConfiguration.CustomInitString = customInitString.Text;

            currentConfiguration.EnableCustomOCSPAddress = enableCustomOCSPAddress.Checked;
            currentConfiguration.CustomOCSPAddress = customOCSPAddress.Text;


            // Built on the folder just copied, so profile names are looked up in the newly chosen
            // folder rather than the one the lists were filled from.
            ProfileConfiguration tempProfile = new ProfileConfiguration(currentConfiguration.ProfileFolder);

            // Index 0 is "новый профиль" and stores the sentinel. Any other entry is read by name
            // and type so that its iProfileIndex can be stored; picking the third item, for
            // example, reads that profile and saves its index.
            if (signProfileListComboBox.SelectedIndex != 0)
            {
                if (!tempProfile.ReadProfile(signProfileListComboBox.Text,
                    (int)ProfileConfiguration.ProfileTypes.SignProfile))
                {
                    MessageBoxEx.Show("Не удалось прочитать список профилей для подписания! Попробуйте перезапустить приложение!",
                        "Ошибка чтения списка профилей");
                    return;
                }

                currentConfiguration.DefaultSignProfile = tempProfile.iProfileIndex;
            }
            else
            {
                // Same formula the constructor compares against, computed from the profile list as
                // it is at save time.
                currentConfiguration.DefaultSignProfile = tempProfile.GetLastProfileIndex() + 1 + (int)Program.OperationType.Sign;
            }

            if (encryptProfileListComboBox.SelectedIndex != 0)
            {
                if (!tempProfile.ReadProfile(encryptProfileListComboBox.Text,
                    (int)ProfileConfiguration.ProfileTypes.EncryptProfile))
                {
                    MessageBoxEx.Show("Не удалось прочитать список профилей для шифрования! Попробуйте перезапустить приложение!",
                        "Ошибка чтения списка профилей");
                    return;
                }

                currentConfiguration.DefaultEncryptProfile = tempProfile.iProfileIndex;
            }
            else
            {
                currentConfiguration.DefaultEncryptProfile = tempProfile.GetLastProfileIndex() + 1 + (int)Program.OperationType.Encrypt;
            }

            if (decryptProfileListComboBox.SelectedIndex != 0)
            {
                if (!tempProfile.ReadProfile(decryptProfileListComboBox.Text,
                    (int)ProfileConfiguration.ProfileTypes.DecryptProfile))
                {
                    MessageBoxEx.Show("Не удалось прочитать список профилей для расшифровывания! Попробуйте перезапустить приложение!",
                        "Ошибка чтения списка профилей");
                    return;
                }

                currentConfiguration.DefaultDecryptProfile = tempProfile.iProfileIndex;
            }
            else
            {
                currentConfiguration.DefaultDecryptProfile = tempProfile.GetLastProfileIndex() + 1 + (int)Program.OperationType.Decrypt;
            }

            // A failed save is reported, but the dialog still closes.
            if (!currentConfiguration.SaveCurrentConfiguration())
            {
                MessageBoxEx.Show("Не удалось сохранить изменения в настройках!",
                    "Ошибка сохранения файла настроек");
            }

            this.Close();
        }

        /// <summary>
        /// Cancel path. When any store list is empty or no folder is chosen, the stored
        /// configuration is deleted before the form closes.
        /// </summary>
        private void button5_Click(object sender, EventArgs e)
        {
            if ((currentConfiguration.UserStoreAddressList.Count == 0)
                || (currentConfiguration.VerifyStoreAddressList.Count == 0)
                || (currentConfiguration.EncryptStoreAddressList.Count == 0)
                || (string.IsNullOrEmpty(profileFolder.Text)))
            {
                currentConfiguration.DeleteConfiguration();
                this.Close();
                return;
            }

            // If a folder was chosen in this session but never saved, only that folder is copied
            // and saved, so the next start has a profile folder. Other edits in the controls are
            // not copied.
            if (currentConfiguration.ProfileFolder == "")
            {
                currentConfiguration.ProfileFolder = profileFolder.Text;
                currentConfiguration.SaveCurrentConfiguration();
            }

            this.Close();
        }

        /// <summary>
        /// Exposes the shared instance. After storeSelection_Click it is the replacement object;
        /// after button4_Click it holds the copied values.
        /// </summary>
        public ApplicationConfiguration CurrentConfiguration
        {
            get
            {
                return currentConfiguration;
            }
        }

        private void storeSelection_Click(object sender, EventArgs e)
        {
            // The store form gets a new object assembled from the current controls rather than
            // currentConfiguration, so it sees edits that have not been saved yet.
            StoreConfigurationForm storeConfigForm = new StoreConfigurationForm(
                new ApplicationConfiguration
                {
                    ProfileFolder = profileFolder.Text,
                    ServiceFilePath = serviceFilePathTextBox.Text,
                    CryptoAxLogFilePath = cryptoAxLogFilePathTextBox.Text,
                    PKILogFilePath = PKILogFilePathTextBox.Text,
                    LogMode = (ApplicationConfiguration.LogModes)logModeComboBox.SelectedIndex,
                    EnableRemoteMode = enableRemoteMode.Checked,
                    RemoteServerAddress = remoteServerAddress.Text,
                    ResultFolderMode = (ApplicationConfiguration.ResultFolderModes)resultFolderMode.SelectedIndex,
                    EnableCustomInitString = enableCustomInitString.Checked,
                    CustomInitString = customInitString.Text,
                    EnableCustomOCSPAddress = enableCustomOCSPAddress.Checked,
                    CustomOCSPAddress = customOCSPAddress.Text,
                }, true);
            // InitializeForm reports through it by ref whether the PKI fell back to demo mode.
            bool bIsDemoMode = false;
            // When initialization fails, the store form is never shown and is disposed in this
            // branch.
            if (!storeConfigForm.InitializeForm(ref bIsDemoMode))
            {
                // возвращаем форму в прежний вид, ничего не возвращая
                if (bIsDemoMode)
                {
                    // выставляем хранилища по умолчанию. иначе никак
                    if (!(storeConfigForm.bUserStoreAddressWasSelected
                        && storeConfigForm.bVerifyStoreAddressWasSelected
                        && storeConfigForm.bEncryptRecepientStoreAddressWasSelected))
                    {
                        // In demo mode, unless all three store flags were set, each list is reset
                        // to the single fixed address below. This way the checks in button4_Click
                        // and button5_Click find non-empty lists.
                        currentConfiguration.UserStoreAddressList.Clear();
                        currentConfiguration.VerifyStoreAddressList.Clear();
                        currentConfiguration.EncryptStoreAddressList.Clear();

                        currentConfiguration.UserStoreAddressList.Add("sscu:My");
                        currentConfiguration.VerifyStoreAddressList.Add("sscu:My");
                        currentConfiguration.EncryptStoreAddressList.Add("sscu:My");
                    }
                }
                storeConfigForm.Dispose();
                return;
            }

            storeConfigForm.ShowDialog(this);
            // After the store dialog closes, currentConfiguration is replaced by a fresh
            // ApplicationConfiguration. The controls are not refreshed, so button4_Click later
            // copies their values onto that new object, while its store lists come from the new
            // instance.
            storeConfigForm.Dispose();

            // если что то поменялось 
            currentConfiguration = new ApplicationConfiguration();
        }

        /// <summary>
        /// Mirrors the checkbox into the text box's Enabled state; the text is saved whether or not
        /// the box is enabled.
        /// </summary>
        private void enableCustomInitString_CheckedChanged(object sender, EventArgs e)
        {
            if (enableCustomInitString.Checked)
                customInitString.Enabled = true;
            else
                customInitString.Enabled = false;
        }

        /// <summary>
        /// Same mirroring for the custom OCSP address box.
        /// </summary>
        private void enableCustomOCSPAddress_CheckedChanged(object sender, EventArgs e)
        {
            if (enableCustomOCSPAddress.Checked)
                customOCSPAddress.Enabled = true;
            else
                customOCSPAddress.Enabled = false;
        }

        private void ContextMenuHandlerConfiguration_GotFocus(object sender, EventArgs e)
        {
            // Clears the TopMost set during construction, so once the dialog has been focused,
            // other windows can cover it again.
            TopMost = false;
        }
    }
}
