/*
 * Shows a dialog that names and saves a ProfileConfiguration attached beforehand. It keeps the
 * application's default-profile settings consistent as profile numbering grows. Built-in command
 * ids start at last profile index + 1, so adding a profile moves each built-in id up by one. Any
 * default sign, encrypt or decrypt setting that pointed at a built-in command is shifted to match.
 * The save is rolled back if the configuration cannot be stored. Finally, for sign, encrypt and
 * decrypt profiles whose default is still a built-in command, the user is asked whether the new
 * profile should become the default.
 */
using System;
using System.Windows.Forms;

namespace ObreTor
{
    public partial class ProfileSaveForm : Form
    {
        /// <summary>
        /// The profile being saved. It must be set through AttachProfileParameters before Save is
        /// clicked, because button1_Click uses it without a null check.
        /// </summary>
        private ProfileConfiguration profileConfigToSave;

        public ProfileSaveForm()
        {
            InitializeComponent();
        }

        public void AttachProfileParameters( ProfileConfiguration profileConfigToSave )
        {
            this.profileConfigToSave = profileConfigToSave;
        }

        /// <summary>
        /// Save handler. The form closes only at the end of this method, so every early return
        /// leaves the dialog open for another attempt.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // Имя профиля не должно быть пустым
            textBox1.Text = textBox1.Text.Trim();
            // The trimmed text is written back to the box, so a name made only of spaces is
            // cleared and rejected here.
            if ( textBox1.Text == "" )
            {
                MessageBoxEx.Show("Введите пожалуйста имя профиля!", "Ошибка сохранения профиля");
                return;
            }

            profileConfigToSave.strProfileName = textBox1.Text;
            // The last index is recorded before writing, so the code can tell afterwards whether
            // WriteProfile added a profile (the index grows) or replaced one (it does not).
            int iLastProfileIndexBeforeSave = profileConfigToSave.GetLastProfileIndex();
            ApplicationConfiguration appConfig = new ApplicationConfiguration();
            // These checks must be done before the write. For example, with last index 2 the
            // built-in sign id is 3 + Sign. If the default equals that value it points at the
            // built-in command rather than at a saved profile.
            bool OldProfileCreatedIsDefaultSignProfile = ( appConfig.DefaultSignProfile == (profileConfigToSave.GetLastProfileIndex()+1)+(int)Program.OperationType.Sign );
            bool OldProfileCreatedIsDefaultEncryptProfile = ( appConfig.DefaultEncryptProfile == (profileConfigToSave.GetLastProfileIndex()+1)+(int)Program.OperationType.Encrypt );
            bool OldProfileCreatedIsDefaultDecryptProfile = ( appConfig.DefaultDecryptProfile == (profileConfigToSave.GetLastProfileIndex()+1)+(int)Program.OperationType.Decrypt );
            // If the write fails, neither the profile set nor the configuration has changed yet,
            // so simply returning is enough.
            if ( !(profileConfigToSave.WriteProfile()) )
            {
                MessageBoxEx.Show("Не удалось сохранить профиль!", "Ошибка сохранения профиля");
                return;
            }
            // Only a newly added profile moves the built-in ids. With last index 2 rising to 3,
            // the built-in sign id goes from 3 + Sign to 4 + Sign, so a matching default is
            // incremented to keep pointing at the same built-in command.
            if (profileConfigToSave.GetLastProfileIndex() > iLastProfileIndexBeforeSave)
            {
                // передвигаем настройки профилей по - умолчанию
                if ( OldProfileCreatedIsDefaultSignProfile )
                {
                    appConfig.DefaultSignProfile += 1;
                }
                if ( OldProfileCreatedIsDefaultEncryptProfile )
                {
                    appConfig.DefaultEncryptProfile += 1;
                }
                if ( OldProfileCreatedIsDefaultDecryptProfile )
                {
                    appConfig.DefaultDecryptProfile += 1;
                }
                if ( !(appConfig.SaveCurrentConfiguration()) )
                {
                    MessageBoxEx.Show("Не удалось сохранить профиль (ошибка внесения изменений в файл конфигурации)!", "Ошибка сохранения профиля");
                    // The profile just written is deleted, so the profile list and the unsaved
                    // default ids stay consistent.
                    profileConfigToSave.DeleteProfile( profileConfigToSave.strProfileName, profileConfigToSave.iProfileType );
                    return;
                }
            }

            // если данный профиль требуется сохранить как профиль для подписания по умолчанию
            switch ( profileConfigToSave.iProfileType )
            {
                // The check uses the new last index, so it is true only when the sign default
                // still points at the built-in command, possibly after the shift above. If a saved
                // profile is already the default, no question is asked.
                case (int)ProfileConfiguration.ProfileTypes.SignProfile:
                    {
                        if (appConfig.DefaultSignProfile == (profileConfigToSave.GetLastProfileIndex() + 1) + (int)Program.OperationType.Sign)
                        {
                            DialogResult UserChoice = MessageBoxEx.Show("Установить данный профиль как профиль для подписания по-умолчанию?", "Сохранение профиля",
                                                MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                            // Cancel returns without closing. The profile is already written and
                            // stays saved. No keeps the current default and proceeds to close.
                            if (UserChoice != DialogResult.Cancel)
                            {
                                if (UserChoice == DialogResult.Yes)
                                {
                                    // The new profile's own index becomes the default. If saving
                                    // the configuration fails, a message is shown but the form
                                    // still closes.
                                    appConfig.DefaultSignProfile = profileConfigToSave.iProfileIndex;
                                    if (!(appConfig.SaveCurrentConfiguration()))
                                        MessageBoxEx.Show("Не удалось установить данный профиль как профиль для подписания по-умолчанию!", "Ошибка сохранения профиля");
                                }
                            }
                            else
                                return;     // отменяем закрытие формы
                        }
                        break;
                    }
                // если данный профиль требуется сохранить как профиль для шифрования по умолчанию
                case (int)ProfileConfiguration.ProfileTypes.EncryptProfile:
                    {
                        if (appConfig.DefaultEncryptProfile == (profileConfigToSave.GetLastProfileIndex() + 1) + (int)Program.OperationType.Encrypt)
                        {
                            DialogResult UserChoice = MessageBoxEx.Show("Установить данный профиль как профиль для шифрования по-умолчанию?", "Сохранение профиля",
                                                MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                            if (UserChoice != DialogResult.Cancel)
                            {
                                if (UserChoice == DialogResult.Yes)
                                {
                                    appConfig.DefaultEncryptProfile = profileConfigToSave.iProfileIndex;
                                    if (!(appConfig.SaveCurrentConfiguration()))
                                        MessageBoxEx.Show("Не удалось установить данный профиль как профиль для шифрования по-умолчанию!", "Ошибка сохранения профиля");
                                }
                            }
                            else
                                return;     // отменяем закрытие формы
                        }
                        break;
                    }
                // если данный профиль требуется сохранить как профиль для расшифрования по умолчанию
                case (int)ProfileConfiguration.ProfileTypes.DecryptProfile:
                    {
                        if (appConfig.DefaultDecryptProfile == (profileConfigToSave.GetLastProfileIndex() + 1) + (int)Program.OperationType.Decrypt)
                        {
                            DialogResult UserChoice = MessageBoxEx.Show("Установить данный профиль как профиль для расшифровывания по-умолчанию?", "Сохранение профиля",
                                                MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                            if (UserChoice != DialogResult.Cancel)
                            {
                                if (UserChoice == DialogResult.Yes)
                                {
                                    appConfig.DefaultDecryptProfile = profileConfigToSave.iProfileIndex;
                                    if (!(appConfig.SaveCurrentConfiguration()))
                                        MessageBoxEx.Show("Не удалось установить данный профиль как профиль для расшифровывания по-умолчанию!", "Ошибка сохранения профиля");
                                }
                            }
                            else
                                return;     // отменяем закрытие формы
                        }
                        break;
                    }
            }
            // Reached after a successful save. The answers No and Yes both end here.
            Close();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // The form closes only when the user confirms cancelling.
            if ( MessageBoxEx.Show("Вы действительно хотите отменить сохранение данного профиля?", "Отмена сохранения профиля",
                MessageBoxButtons.YesNo, MessageBoxIcon.None) == DialogResult.Yes )
            {
                Close();
                return;
            }
        }
    }
}
