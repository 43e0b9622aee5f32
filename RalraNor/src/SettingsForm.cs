using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace RalraNor
{
    /// <summary>
    /// Главное окно: настройки сервиса из файла настроек пользователя, одно поле на настройку.
    /// </summary>
    public partial class SettingsForm : Form
    {
        /// <summary>
        /// One parser instance serves the form's whole life: it holds the values read on load and
        /// written on every save.
        /// </summary>
        private ConfigFileParser configParser = new ConfigFileParser();

        public SettingsForm()
        {
            InitializeComponent();
        }

        private void SettingsForm_Load(object sender, EventArgs e)
        {
            // The module list is filled before LoadFromParser sets comboBoxDefaultModule.Text, so
            // the saved module can match a listed item.
            comboBoxDefaultModule.Items.AddRange(ConfigFileParser.GetModulesList().ToArray());
            configParser.ParseUserConfigFile();
            LoadFromParser();
        }

        //  Поля окна <- свойства объекта настроек
        private void LoadFromParser()
        {
            checkBoxShowTrayIcon.Checked = configParser.GetShowTrayIcon();
            checkBoxLoadAtStartup.Checked = configParser.GetLoadAtStartup();
            // Assigning NumericUpDown.Value outside the control's Minimum..Maximum throws
            // ArgumentOutOfRangeException, so a value in the file beyond the designer's range
            // stops loading here.
            numericUpDownLogMode.Value = configParser.GetLogMode();
            textBoxLogFile.Text = configParser.GetLogFileName();
            checkBoxIgnoreUnknownRevocationStatus.Checked = configParser.GetIgnoreUnknownRevocationStatus();
            checkBoxCheckSignCertExpired.Checked = configParser.GetCheckSignCertExpired();
            checkBoxFullCheckSignCert.Checked = configParser.GetFullCheckSignCert();
            checkBoxAllowRemoteServerStoragesAccess.Checked = configParser.GetAllowRemoteServerStoragesAccess();
            checkBoxAllowRemotePrivateKeyAccess.Checked = configParser.GetAllowRemotePrivateKeyAccess();
            checkBoxAllowServicePrivateKeyAccess.Checked = configParser.GetAllowServicePrivateKeyAccess();
            checkBoxForceCRLDownload.Checked = configParser.GetForceCRLDownload();
            checkBoxUseOnlyCustomCDPs.Checked = configParser.GetUseOnlyCustomCDPs();
            checkBoxCheckOCSP.Checked = configParser.GetCheckOCSP();
            textBoxOCSPFileName.Text = configParser.GetOCSPFileName();
            checkBoxUnloadPFXAfterUsage.Checked = configParser.GetUnloadPFXAfterUsage();
            numericUpDownGeneralTimeout.Value = configParser.GetGeneralTimeout();
            numericUpDownCRLTimeout.Value = configParser.GetCRLTimeout();
            numericUpDownOCSPTimeout.Value = configParser.GetOCSPTimeout();
            numericUpDownTSPTimeout.Value = configParser.GetTSPTimeout();
            // The combo box items must follow the order of the proxy type values; a value at or
            // past the item count throws ArgumentOutOfRangeException.
            comboBoxProxyType.SelectedIndex = (int)configParser.GetProxyType();
            textBoxProxyAddress.Text = configParser.GetProxyAddress();
            numericUpDownProxyPort.Value = configParser.GetProxyPort();
            textBoxProxyLogin.Text = configParser.GetProxyLogin();
            textBoxProxyPassword.Text = configParser.GetProxyPassword();
            checkBoxEnableHttp.Checked = configParser.GetEnableHttp();
            numericUpDownHttpPort.Value = configParser.GetHttpPort();
            checkBoxEnableDedicatedHttpPort.Checked = configParser.GetEnableDedicatedHttpPort();
            checkBoxEnableHttps.Checked = configParser.GetEnableHttps();
            numericUpDownHttpsPort.Value = configParser.GetHttpsPort();
            checkBoxEnableDedicatedHttpsPort.Checked = configParser.GetEnableDedicatedHttpsPort();
            checkBoxEnableAuth.Checked = configParser.GetEnableAuth();
            textBoxAuthUsername.Text = configParser.GetAuthUsername();
            textBoxAuthPassword.Text = configParser.GetAuthPassword();
            checkBoxEnablePipe.Checked = configParser.GetEnablePipe();
            textBoxPipeName.Text = configParser.GetPipeName();
            comboBoxDefaultModule.Text = configParser.GetDefaultModule();
            checkBoxEnableCertMan.Checked = configParser.GetCertManEnabled();
            textBoxCertManUrl.Text = configParser.GetCertManUrl();
            numericUpDownCertInclude.Value = configParser.GetCertInclude();
            textBoxTSPUrl.Text = configParser.GetTspUrl();
            numericUpDownMod_Spki_EncryptionAlg.Value = configParser.GetMod_Spki_EncryptionAlg();
            checkBoxMod_Spki_UpdateCrl.Checked = configParser.GetMod_Spki_UpdateCrl();
            checkBoxMod_Spki_LoadAnyProfile.Checked = configParser.GetMod_Spki_LoadAnyProfile();
            checkBoxMod_Spki_UseAIACDP.Checked = configParser.GetMod_Spki_UseAIACDP();
            checkBoxMod_Spki_InitVerifyContext.Checked = configParser.GetMod_Spki_InitVerifyContext();
            // В файле хранятся только отмеченные профили.
            checkedListBoxMod_Spki_UpdateCrlProfiles.Items.Clear();
            // Every loaded profile is checked; SaveToParser passes only CheckedItems, so
            // unchecking a profile drops it from the file on the next save.
            foreach (string s in configParser.strMod_Spki_UpdateCrlProfileList)
                checkedListBoxMod_Spki_UpdateCrlProfiles.Items.Add(s, true);
            // Each list is cleared first, so it holds exactly the file's entries.
            listBoxExtensions.Items.Clear();
            listBoxExtensions.Items.AddRange(configParser.strExtensionsList.ToArray());
            listBoxCustomCDP.Items.Clear();
            listBoxCustomCDP.Items.AddRange(configParser.strCustomCDPList.ToArray());
            listBoxErrorHandlers.Items.Clear();
            listBoxErrorHandlers.Items.AddRange(configParser.strErrorHandlersList.ToArray());
            textBoxHostNameTLS.Text = configParser.GetHostCert();
        }

        //  Поля окна -> свойства объекта настроек
        private void SaveToParser()
        {
            configParser.AssignShowTrayIcon(checkBoxShowTrayIcon.Checked);
            configParser.AssignLoadAtStartup(checkBoxLoadAtStartup.Checked);
            // The decimal-to-UInt32 cast drops any fraction; a negative value would throw
            // OverflowException.
            configParser.AssignLogMode((UInt32)numericUpDownLogMode.Value);
            configParser.AssignLogFileName(textBoxLogFile.Text);
            configParser.AssignIgnoreUnknownRevocationStatus(checkBoxIgnoreUnknownRevocationStatus.Checked);
            configParser.AssignCheckSignCertExpired(checkBoxCheckSignCertExpired.Checked);
            configParser.AssignFullCheckSignCert(checkBoxFullCheckSignCert.Checked);
            configParser.AssignAllowRemoteServerStoragesAccess(checkBoxAllowRemoteServerStoragesAccess.Checked);
            configParser.AssignAllowRemotePrivateKeyAccess(checkBoxAllowRemotePrivateKeyAccess.Checked);
            configParser.AssignAllowServicePrivateKeyAccess(checkBoxAllowServicePrivateKeyAccess.Checked);
            configParser.AssignForceCRLDownload(checkBoxForceCRLDownload.Checked);
            configParser.AssignUseOnlyCustomCDPs(checkBoxUseOnlyCustomCDPs.Checked);
            configParser.AssignCheckOCSP(checkBoxCheckOCSP.Checked);
            configParser.AssignOCSPFileName(textBoxOCSPFileName.Text);
            configParser.AssignUnloadPFXAfterUsage(checkBoxUnloadPFXAfterUsage.Checked);
            // The timeouts and HTTP ports go over as decimal, unlike the values cast to UInt32
            // here.
            configParser.AssignGeneralTimeout(numericUpDownGeneralTimeout.Value);
            configParser.AssignCRLTimeout(numericUpDownCRLTimeout.Value);
            configParser.AssignOCSPTimeout(numericUpDownOCSPTimeout.Value);
            configParser.AssignTSPTimeout(numericUpDownTSPTimeout.Value);
            // SelectedIndex is -1 when no proxy type is selected.
            configParser.AssignProxyType(comboBoxProxyType.SelectedIndex);
            configParser.AssignProxyAddress(textBoxProxyAddress.Text);
            configParser.AssignProxyPort((UInt32)numericUpDownProxyPort.Value);
            configParser.AssignProxyLogin(textBoxProxyLogin.Text);
            configParser.AssignProxyPassword(textBoxProxyPassword.Text);
            configParser.AssignEnableHttp(checkBoxEnableHttp.Checked);
            configParser.AssignHttpPort(numericUpDownHttpPort.Value);
            configParser.AssignEnableDedicatedHttpPort(checkBoxEnableDedicatedHttpPort.Checked);
            configParser.AssignEnableHttps(checkBoxEnableHttps.Checked);
            configParser.AssignHttpsPort(numericUpDownHttpsPort.Value);
            configParser.AssignEnableDedicatedHttpsPort(checkBoxEnableDedicatedHttpsPort.Checked);
            configParser.AssignEnableAuth(checkBoxEnableAuth.Checked);
            configParser.AssignAuthUsername(textBoxAuthUsername.Text);
            configParser.AssignAuthPassword(textBoxAuthPassword.Text);
            configParser.AssignEnablePipe(checkBoxEnablePipe.Checked);
            configParser.AssignPipeName(textBoxPipeName.Text);
            configParser.AssignDefaultModule(comboBoxDefaultModule.Text);
            configParser.AssignEnableCertMan(checkBoxEnableCertMan.Checked);
            configParser.AssignCertManUrl(textBoxCertManUrl.Text);
            configParser.AssignCertInclude((UInt32)numericUpDownCertInclude.Value);
            configParser.AssignTSPUrl(textBoxTSPUrl.Text);
            configParser.AssignMod_Spki_EncryptionAlg((UInt32)numericUpDownMod_Spki_EncryptionAlg.Value);
            configParser.AssignMod_Spki_UpdateCrl(checkBoxMod_Spki_UpdateCrl.Checked);
            configParser.AssignMod_Spki_LoadAnyProfile(checkBoxMod_Spki_LoadAnyProfile.Checked);
            configParser.AssignMod_Spki_UseAIACDP(checkBoxMod_Spki_UseAIACDP.Checked);
            configParser.AssignMod_Spki_InitVerifyContext(checkBoxMod_Spki_InitVerifyContext.Checked);
            configParser.AssignModSpkiUpdateCrlProfilesList(checkedListBoxMod_Spki_UpdateCrlProfiles.CheckedItems);
            configParser.AssignExtensionsList(listBoxExtensions.Items);
            configParser.AssignCustomCDPList(listBoxCustomCDP.Items);
            configParser.AssignErrorHandlersList(listBoxErrorHandlers.Items);
            configParser.AssignHostNameTLS(textBoxHostNameTLS.Text);
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            // The fields must reach the parser before writing. This button writes only the user
            // file; the common file goes through SaveSettingsToCommon.
            SaveToParser();
            configParser.WriteUserConfigFile();
        }

        private void buttonSaveAsCommon_Click(object sender, EventArgs e)
        {
            // Window path: strTempFileName is produced by WriteTempConfigFile.
            SaveSettingsToCommon(false, false, null);
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Общий файл настроек пишет копия программы с правами администратора. Окно
        /// (fromTempFile = false) пишет свои значения во временный файл и запускает такую копию с
        /// "SaveToCommon <временный файл>"; та (fromTempFile = true) читает временный файл и пишет
        /// общий. isConsole: запуск из командной строки, ошибка только в коде выхода 1.
        /// </summary>
        public void SaveSettingsToCommon(bool isConsole, bool fromTempFile, string strTempFileName)
        {
            if (fromTempFile)
            {
                // The write is tried only after the temp file parses. The temp file is deleted
                // only when both steps succeed and is kept otherwise. The exit code is the only
                // failure signal the window side sees through RunElevated, and it is set only when
                // isConsole is true.
                if (configParser.ParseTempConfigFile(strTempFileName) && configParser.WriteCommonConfigFile())
                    File.Delete(strTempFileName);
                else if (isConsole)
                    Environment.ExitCode = 1;
                // Returning here keeps SaveToParser from replacing the values just read from the
                // temp file with this form's fields.
                return;
            }
            // Edits not yet saved with buttonSave go into the common file too.
            SaveToParser();
            // A failed temp write ends here with no message and no elevated run.
            if (!configParser.WriteTempConfigFile(out strTempFileName))
                return;
            // The path is quoted so that a path with spaces stays one argument.
            int exitCode = RunElevated("SaveToCommon \"" + strTempFileName + "\"");
            // An exit code of 0 is success; anything else counts as failure.
            if (!isConsole)
                MessageBox.Show(exitCode == 0 ? "Общие настройки сохранены." : "Не удалось сохранить общие настройки.", "Сохранение общих настроек",
                    MessageBoxButtons.OK, exitCode == 0 ? MessageBoxIcon.Information : MessageBoxIcon.Error);
        }

        private void btnGenSSLCertificate_Click(object sender, EventArgs e)
        {
            // The domains go as one quoted argument, joined with ";".
            if (RunElevated("GenSSLCertificate \"" + string.Join(";", Utils.ParseDomainsInput(textBoxHostNameTLS.Text)) + "\"") != 0)
                MessageBox.Show("Не удалось сформировать сертификат TLS.", "Формирование сертификата TLS", MessageBoxButtons.OK, MessageBoxIcon.Error);
            // Runs after both success and failure.
            textBoxHostNameTLS.Text = configParser.GetHostCert();
        }

        // Запускает эту программу с правами администратора и ждёт её завершения.
        private static int RunElevated(string arguments)
        {
            // Location is this program's own file, so the elevated copy takes the command from its
            // arguments.
            ProcessStartInfo info = new ProcessStartInfo(Assembly.GetExecutingAssembly().Location, arguments);
            // "runas" brings up the elevation prompt. If the prompt is declined, Process.Start
            // throws Win32Exception to the caller.
            info.Verb = "runas";
            using (Process p = Process.Start(info))
            {
                // Blocks the calling thread, and so the window, until the elevated copy exits.
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        //  Списки
        private void buttonAddExtension_Click(object sender, EventArgs e)
        {
            AddFromTextBox(textBoxNewExtension, listBoxExtensions);
        }

        private void buttonRemoveExtension_Click(object sender, EventArgs e)
        {
            RemoveSelected(listBoxExtensions);
        }

        private void buttonAddProfile_Click(object sender, EventArgs e)
        {
            // Blank or whitespace-only text adds nothing. Duplicates are not checked. The box is
            // cleared either way.
            if (textBoxNewProfile.Text.Trim() != "")
                checkedListBoxMod_Spki_UpdateCrlProfiles.Items.Add(textBoxNewProfile.Text.Trim(), true);
            textBoxNewProfile.Text = "";
        }

        private void buttonRemoveProfile_Click(object sender, EventArgs e)
        {
            RemoveSelected(checkedListBoxMod_Spki_UpdateCrlProfiles);
        }

        private void buttonAddCDP_Click(object sender, EventArgs e)
        {
            SelectCDPTypeForm cdpForm = new SelectCDPTypeForm();
            cdpForm.ShowDialog(this);
            if (cdpForm.strNewCDP != "")
                listBoxCustomCDP.Items.Add(cdpForm.strNewCDP);
        }

        private void buttonRemoveCDP_Click(object sender, EventArgs e)
        {
            RemoveSelected(listBoxCustomCDP);
        }

        private void buttonAddErrorHandler_Click(object sender, EventArgs e)
        {
            AddFromTextBox(textBoxNewErrorHandler, listBoxErrorHandlers);
        }

        private void buttonRemoveErrorHandler_Click(object sender, EventArgs e)
        {
            RemoveSelected(listBoxErrorHandlers);
        }

        private static void AddFromTextBox(TextBox textBox, ListBox listBox)
        {
            // Same rule as for profiles: trimmed, blank ignored, no duplicate check, box always
            // cleared.
            if (textBox.Text.Trim() != "")
                listBox.Items.Add(textBox.Text.Trim());
            textBox.Text = "";
        }

        private static void RemoveSelected(ListBox listBox)
        {
            // SelectedIndex is -1 when nothing is selected. With several items selected, only the
            // lowest index is removed.
            if (listBox.SelectedIndex != -1)
                listBox.Items.RemoveAt(listBox.SelectedIndex);
        }
    }
}
