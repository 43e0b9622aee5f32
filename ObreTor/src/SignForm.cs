/*
 * Runs a three-page wizard that signs one file through the EosCrypto COM object, using a
 * certificate chosen from a tree filled by PKITreeHandler. The constructor stores the input and
 * output paths, then InitializeMaster must be called: it initializes both COM objects, creates the
 * tree handler, fills the three synchronized profile lists and selects a profile. Selecting a
 * profile raises profileListComboBox_SelectedIndexChanged, which loads it into
 * currentProfileConfig and the controls. Moving forward through the tabs runs
 * SignatureMaster_Selected, which checks each page left behind and can send the user back.
 * button9_Click signs (Sign2) or countersigns after verification (CoSign), offers to save the
 * profile and closes the form; in silent mode InitializeMaster calls it directly and shows the
 * wizard only when no profile is selected or a step fails.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using EOSPKILib;
using EOSCrypto;
namespace ObreTor
{
    public  partial class SignForm : Form
    {
        /// <summary>
        /// PKI COM object; InitializeMaster calls Init on it before the tree handler or ShowCert2
        /// can use it.
        /// </summary>
        private PKIClass EosPKI = new PKIClass();
        /// <summary>
        /// Crypto COM object; InitializeMaster calls Init2 on it before button9_Click can call
        /// Sign2 or CoSign.
        /// </summary>
        private Crypto2Class EosCrypto = new Crypto2Class();

        /// <summary>
        /// Full path of the file being signed. The text after the last backslash is its bare name,
        /// used for the default signature name, and the text up to it is its folder.
        /// </summary>
        private string strFileName = "";

        /// <summary>
        /// On input, a fixed path for the signature that locks the name and folder fields when not
        /// empty. After a successful signing it is overwritten with folder + "\" + name.
        /// </summary>
        public string strResultFileName = "";
        /// <summary>
        /// Store list passed by ref to the tree handler. It is replaced from the configuration in
        /// the constructor and again in SettingsButton_Click.
        /// </summary>
        private List<string> userStoreAddress = new List<string>(0);
        private List<string> verifyStoreAddress = new List<string>(0);

        /// <summary>
        /// Set by certificatesTree_AfterSelect when a level-1 node is picked, and passed by ref to
        /// the tree handler, which checks and updates it.
        /// </summary>
        private bool bCertificateWasSelected;
        /// <summary>
        /// True once the user has confirmed edits to a loaded profile. It is reset whenever a saved
        /// profile is selected. It suppresses further "change profile?" prompts and makes
        /// button9_Click offer to write the profile.
        /// </summary>
        private bool bProfileWasChanged;
        private ProfileConfiguration currentProfileConfig = null;
        private PKITreeHandler SignatureMasterTreeHandler;
        /// <summary>
        /// Values below 2 are signed with Sign2, where 1 also sets the remark flag; 2 goes through
        /// verification and CoSign. Any value above 0 locks the file fields and the format
        /// checkboxes.
        /// </summary>
        private int iSignatureType;
        private bool bSilentMode; // Если стоял в TRUE - значит передана команда обработки хотябы 1 папки целиком и пользователь не обрабатывает промежуточные окна
        /// <summary>
        /// Both force flags are applied after a profile is loaded. They override its values and
        /// disable the checkbox, but only when true.
        /// </summary>
        private bool bForceUseBase64;
        private bool bForceUseAttachedSignature;
        /// <summary>
        /// Set on each failure path of button9_Click and never cleared in this class. In silent
        /// mode it makes InitializeMaster show the wizard after the signing attempt.
        /// </summary>
        private bool bShowDialogOnError;
        /// <summary>
        /// Makes TopMost set only on the first initialization; SignForm_GotFocus clears it again.
        /// </summary>
        private bool bIsFirstInit = true;
        /// <summary>
        /// Profile type derived from iSignatureType. It filters the profile list and is stored into
        /// a new profile before saving.
        /// </summary>
        private int iProfileType;
        private bool bSaveFolderToProfile = true; // Данный параметр указывает, что в папку, указанную в профиле ранее не производилась запись (заблокирована или нет)
        /// <summary>
        /// When true, COM initialization and signing exceptions are rethrown to the caller after
        /// the message box.
        /// </summary>
        private bool bThrowOuterExceptions;
        private int iResultFolderMode; // Режим вывода файлов результата

        /// <summary>
        /// Reflects the checkbox state at the time of reading, whether or not a signature was
        /// actually produced.
        /// </summary>
        public bool AttachedSignatureWasMade 
        {
            get
            {
                return attachedSignatureCheckbox.Checked;
            }
        }
        /// <summary>
        /// Only stores inputs and store lists. InitializeMaster must follow, because the COM
        /// objects, tree handler and profile lists are set up there. Passing bBlockAttachedCheckBox
        /// keeps the attached-signature checkbox disabled.
        /// </summary>
        public SignForm(string strFileName, string strResultFileName, bool bBlockAttachedCheckBox, bool bThrowOuterExceptions)
        {
            InitializeComponent();
            ApplicationConfiguration AppConfig = new ApplicationConfiguration();
            this.strFileName = strFileName;
            this.userStoreAddress = AppConfig.UserStoreAddressList;
            this.verifyStoreAddress = AppConfig.VerifyStoreAddressList;
            this.strResultFileName = strResultFileName;
            if (bBlockAttachedCheckBox)
            {
                attachedSignatureCheckbox.Enabled = false;
            }
            this.bThrowOuterExceptions = bThrowOuterExceptions;
        }

        // Инициализировать мастер подписания
        public bool InitializeMaster(string strSelectedProfileName, int iSignatureType, bool bSilentMode, bool bForceUseAttachedSignature, bool bForceUseBase64, int iResultFolderMode)
        {
            // An empty file name or profile folder returns false before any state is set, so the
            // form must not be shown in that case.
            ApplicationConfiguration localConfiguration = new ApplicationConfiguration();
            if ((strFileName == "") || (localConfiguration.ProfileFolder == ""))
            {
                return false;
            }
            this.iSignatureType = iSignatureType;
            this.bSilentMode = bSilentMode;
            this.bForceUseAttachedSignature = bForceUseAttachedSignature;
            this.bForceUseBase64 = bForceUseBase64;
            this.iResultFolderMode = iResultFolderMode;
            // Подпись (0), дополнение подписи (1) и заверяющая подпись (2) ведут свои профили: типы 0, 6 и 7
            this.iProfileType = (iSignatureType == 0) ? (int)ProfileConfiguration.ProfileTypes.SignProfile :
                ((iSignatureType == 1) ? (int)ProfileConfiguration.ProfileTypes.AddSignProfile : (int)ProfileConfiguration.ProfileTypes.CoSignProfile);
            // Fresh profile object; profileListComboBox_SelectedIndexChanged fills it from the
            // selected profile via ReadProfileFromBase.
            currentProfileConfig = new ProfileConfiguration(localConfiguration.ProfileFolder);

            try
            {
                // If Init fails, the form is closed and false is returned; this block does not
                // rethrow.
                EosPKI.Init(localConfiguration.PKIInitString);
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                MessageBoxEx.Show("Не удалось инициализировать EosPKI! Сообщение об ошибке: " + exc.Message, "Ошибка инициализации компонент");
                Close();
                return false;
            }
            try
            {
                // If Init2 fails, the form is closed, then the exception is rethrown or false is
                // returned, depending on bThrowOuterExceptions.
                EosCrypto.Init2(localConfiguration.CryptoInitString);
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                MessageBoxEx.Show("Не удалось инициализировать EosCrypto! Сообщение об ошибке: " + exc.Message, "Ошибка инициализации компонент");
                Close();
                if (bThrowOuterExceptions) throw exc;
                return false;
            }
            // Must exist before the profile index is set below, because the selection handler
            // calls into it.
            SignatureMasterTreeHandler = new PKITreeHandler(EosPKI, iProfileType);

            // The type and format page is locked for types 1 and 2: the processed file is itself the
            // attached signature, unless the signature to extend is given as the result file.
            if (iSignatureType > 0)
            {
                attachedSignatureCheckbox.Checked = (strResultFileName == "");
            }

            // Item 0 is the "new profile" entry, so a profile at list position k sits at index k + 1.
            // Setting the index raises profileListComboBox_SelectedIndexChanged, which loads it.
            List<ProfileConfiguration.ProfileIndex> availableProfiles = currentProfileConfig.GetProfileListByType(iProfileType);
            // If no profile name matches strSelectedProfileName, the index stays 0. Example:
            // profiles "A" and "B" with "B" requested give k = 1, so index 2.
            int selectedIndex = 0;
            for (int k = 0; k < availableProfiles.Count; k++)
            {
                // Only the first list is checked for duplicates. All three lists get the same
                // items in the same order, which ProfileSelectedIndexesAreEqual relies on.
                if (!profileListComboBox.Items.Contains(availableProfiles[k].strProfileName))
                {
                    profileListComboBox.Items.Add(availableProfiles[k].strProfileName);
                    profileListComboBox2.Items.Add(availableProfiles[k].strProfileName);
                    profileListComboBox3.Items.Add(availableProfiles[k].strProfileName);
                }
                if (strSelectedProfileName == availableProfiles[k].strProfileName)
                {
                    selectedIndex = k + 1;
                }
            }
            // The first list starts with no selection, so even index 0 raises the change handler
            // on the first call. On a later call with the same index no event fires, which is why
            // SettingsButton_Click calls the handler itself.
            profileListComboBox.SelectedIndex = selectedIndex;

            // Replaces any earlier context menu with a single item that opens the full certificate
            // view.
            certificatesTree.ContextMenu = new ContextMenu();
            MenuItem showFullCertInfo = new MenuItem("Показать полную информацию о сертификате");
            showFullCertInfo.Click += new EventHandler(ShowFullCertInfo_Click);
            certificatesTree.ContextMenu.MenuItems.Add(showFullCertInfo);

            // Если указано имя выходного файла, заблокировать изменение папки
            if (strResultFileName != "")
            {
                // This runs after the profile load, so its values override the defaults the
                // handler wrote. Example: "C:\out\a.sig" gives the name "a.sig" and the folder
                // "C:\out\", including the trailing backslash.
                bSaveFolderToProfile = false;
                sigFileName.Text = strResultFileName.Substring(strResultFileName.LastIndexOf("\\") + 1);
                sigFileFolder.Text = strResultFileName.Substring(0, strResultFileName.LastIndexOf("\\") + 1);
                sigFileName.ReadOnly = true;
                sigFileFolder.ReadOnly = true;
                sigFileMask.ReadOnly = true;
                browseResultFolderButton.Enabled = false;
                browseResultFileButton.Enabled = false;
            }

            // Если "молчащий режим", сразу подписать; без профиля или при ошибке - показать мастер
            if (bSilentMode)
            {
                // Silent mode needs a saved profile; with "new profile" selected it falls back to
                // the interactive wizard.
                if (profileListComboBox.SelectedIndex == 0)
                {
                    this.bSilentMode = false;
                }
                else
                {
                    // Null arguments are allowed because in silent mode button9_Click skips the
                    // page checks that use the sender.
                    button9_Click(null, null);
                }
                // The dialog opens when no silent signing happened or when that attempt set
                // bShowDialogOnError. bSilentMode is cleared first so that success messages and
                // profile prompts appear.
                if (!this.bSilentMode || bShowDialogOnError)
                {
                    LoadFormHandler.StopThread();
                    if (bIsFirstInit)
                    {
                        this.TopMost = true;
                        this.bIsFirstInit = false;
                    }
                    this.bSilentMode = false;
                    ShowDialog();
                }
            }

            // Reached on every path that returns true, whether or not the dialog was shown, so
            // StopThread can run twice.
            LoadFormHandler.StopThread();
            if (bIsFirstInit)
            {
                this.TopMost = true;
                this.bIsFirstInit = false;
            }
            return true;
        }

                /// <summary>
                /// Advances the wizard one page; the Selected event then checks the page that was
                /// left.
                /// </summary>
                private void button1_Click(object sender, EventArgs e)
        {
            SignatureMaster.SelectedIndex++;
        }

        /// <summary>
        /// "Далее" on the first page. The index change raises SignatureMaster_Selected, which can
        /// reset the index to 0 if the certificate check fails.
        /// </summary>
        private void button4_Click(object sender, EventArgs e)
        {
            SignatureMaster.SelectedIndex++;
        }

        private void button7_Click(object sender, EventArgs e)
        {
            // "Далее" on the second page. SignatureMaster_Selected then runs both page checks and
            // can step back.
            SignatureMaster.SelectedIndex++;
        }

        /// <summary>
        /// Stepping back from page 2 to page 1 still raises SignatureMaster_Selected, and because
        /// the index is above 0 the certificate check runs again.
        /// </summary>
        private void button6_Click(object sender, EventArgs e)
        {
            SignatureMaster.SelectedIndex--;
        }

        private void button10_Click(object sender, EventArgs e)
        {
            SignatureMaster.SelectedIndex--;
        }

        /// <summary>
        /// Performs the signing, by the "Готово" button or directly from InitializeMaster in silent
        /// mode. Every early return leaves the form open with bShowDialogOnError set, except when
        /// the user picks no signature for a countersignature.
        /// </summary>
        private void button9_Click(object sender, EventArgs e)
        {
            ApplicationConfiguration AppConfig = new ApplicationConfiguration();

            // Only interactive plain signing re-runs the page checks. Calling
            // SignatureMaster_Selected directly repeats the checks of pages 1 and 2, which copy
            // the checkbox state into the profile, before the file-name page is checked.
            if (!this.bSilentMode && this.iSignatureType == 0)
            {
                SignatureMaster_Selected(sender, null);
                if (!FileNameSelectionPageLeft())
                {
                    // The fields are unlocked so that the user can correct a name or folder that
                    // may have been locked by a fixed result path.
                    bShowDialogOnError = true;
                    sigFileName.ReadOnly = false;
                    sigFileFolder.ReadOnly = false;
                    sigFileMask.ReadOnly = false;
                    browseResultFolderButton.Enabled = true;
                    browseResultFileButton.Enabled = true;
                    return;
                }
            }

            // Bare name passed to Sign2 and CoSign; "C:\d\doc.txt" becomes "doc.txt", and a name
            // without a backslash is used as is.
            string strInFileName = "";
            if (strFileName.IndexOf("\\") == -1)
            {
                strInFileName = strFileName;
            }
            else
            {
                strInFileName = strFileName.Substring(strFileName.LastIndexOf("\\") + 1);
            }

            // Checked only for plain signing. On "Yes" the old file is deleted before Sign2 runs,
            // so a failing Sign2 leaves no file under that name.
            if (this.iSignatureType == 0 && File.Exists(sigFileFolder.Text + "\\" + sigFileName.Text))
            {
                if (MessageBoxEx.Show("Цифровая подпись с таким именем файла уже существует.\r\nЖелаете, чтобы новая подпись была все равно сохранена под данным именем?", "Сохранение файла электронной подписи", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    File.Delete(sigFileFolder.Text + "\\" + sigFileName.Text);
                }
                else
                {
                    bShowDialogOnError = true;
                    sigFileName.ReadOnly = false;
                    sigFileFolder.ReadOnly = false;
                    sigFileMask.ReadOnly = false;
                    browseResultFolderButton.Enabled = true;
                    browseResultFileButton.Enabled = true;
                    return;
                }
            }

            try
            {
                // True only for type 1. It is passed to Sign2 as 1/0 and also blanks
                // strInFileName.
                bool bSignatureRemark = false;
                if (this.iSignatureType == 1)
                {
                    bSignatureRemark = true;
                }

                string strSignatureResultFileName;
                // The choice follows the profile's stored flag, while Sign2's attached argument
                // uses the checkbox. SigTypeAndFormatPageLeft copies the checkbox into the profile
                // on confirmation or when no saved profile is loaded.
                if (currentProfileConfig.signatureParams.bUseAttachedSignature)
                {
                    if (this.iSignatureType > 0)
                    {
                        // CoSign for attached signature only
                        strSignatureResultFileName = "attached";
                    }
                    else
                    {
                        // Custom profile that just has equal params for attached signature and for absolute path to signature file
                        strSignatureResultFileName = sigFileFolder.Text + "\\" + sigFileName.Text;
                    }
                }
                else
                {
                    strSignatureResultFileName = sigFileFolder.Text + "\\" + sigFileName.Text;
                }

                // The user store has to be set before signing. On failure the method returns
                // without closing the form and without a message here.
                if (!SignatureMasterTreeHandler.SetCurrentStore(ref userStoreAddress))
                {
                    bShowDialogOnError = true;
                    return;
                }
                if (this.iSignatureType < 2)
                {
                    // Обычная подпись
                    if (bSignatureRemark) strInFileName = "";
                    // Each bool is passed as 1 or 0 via Convert.ToInt32.
                    this.EosCrypto.Sign2(this.strFileName, strSignatureResultFileName, currentProfileConfig.signatureParams.strUserCert, Convert.ToInt32(attachedSignatureCheckbox.Checked), 2, signatureComment.Text, strInFileName, Convert.ToInt32(bSignatureRemark), Convert.ToInt32(base64CheckBox.Checked));
                    if (!this.bSilentMode) MessageBoxEx.Show("Электронная подпись успешно создана!", "Успешное завершение операции");
                }
                else
                {
                    // Заверяющая подпись
                    if (currentProfileConfig.strProfileName == "" && currentProfileConfig.iProfileType == -1)
                    {
                        // The warning appears only when no saved profile is loaded, that is, with
                        // an empty name and type -1.
                        MessageBoxEx.Show("Для создания заверяющей подписи необходимо, чтобы исходная подпись была верна.\r\nСейчас будет запущен мастер проверки подписи. По окончании работы мастера будет создана удостоверяющая подпись", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                    // -1 means that no signature was picked in the verification dialog.
                    int iVerifiedSignatureIndex = -1;
                    VerifyClass verification = new VerifyClass();
                    verification.SetResultDialogTitleAndBehavior("Выберите из списка подпись, для которой будет создана заверяющая:", true);
                    // The form is hidden while the verification dialog runs and is shown again
                    // afterwards. Verification uses verifyStoreAddress, not the user store.
                    this.Hide();
                    LoadFormHandler.StartThread();
                    verification.Verify(AppConfig.CryptoInitString, AppConfig.PKIInitString, this.strFileName, strSignatureResultFileName, ref verifyStoreAddress, true, false);
                    this.Show();
                    iVerifiedSignatureIndex = verification.GetSelectedSignatureIndex();
                    if (iVerifiedSignatureIndex != -1)
                    {
                        // Here the index is not -1. A different negative value would make
                        // Convert.ToUInt32 throw, and the catch below would report it.
                        this.EosCrypto.CoSign(this.strFileName, strSignatureResultFileName, currentProfileConfig.signatureParams.strUserCert, 0, signatureComment.Text, strInFileName, Convert.ToUInt32(iVerifiedSignatureIndex), 1);
                        if (!this.bSilentMode) MessageBoxEx.Show("Электронная подпись успешно создана!", "Успешное завершение операции");
                    }
                    else
                    {
                        // The user picked no signature, so the form closes without signing, and
                        // strResultFileName keeps its earlier value.
                        this.Close();
                        return;
                    }
                }
            }
            catch (Exception ex)
            {                
                // Any exception from the store, Sign2, verification or CoSign is shown, then the
                // form stays open or the exception is rethrown.
                MessageBoxEx.Show("Не удалось создать электронную подпись с указанными параметрами!\r\nСообщение об ошибке: " + ex.Message, "Ошибка создания электронной подписи");
                bShowDialogOnError = true;
                if (bThrowOuterExceptions) throw ex;
                return;
            }            
            // Built from the text fields on every success path. Example: "C:\out" and
            // "doc.txt.sig" give "C:\out\doc.txt.sig".
            this.strResultFileName = sigFileFolder.Text + "\\" + sigFileName.Text;
                
            // Profile prompts happen only interactively. With no saved profile loaded, or when
            // "save in new profile" is ticked, the profile gets the current type and
            // ProfileSaveForm is shown. Otherwise the existing profile is rewritten, but only
            // after confirmed edits.
            if (!this.bSilentMode)
            {
                if (currentProfileConfig.strProfileName == "" || currentProfileConfig.iProfileType == -1 || saveNewProfileCheckBox.Checked)
                {
                    if (MessageBoxEx.Show("Вы желаете сохранить данные параметры создания подписи в профиле?", "Сохранение профиля", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        currentProfileConfig.iProfileType = iProfileType;
                        ProfileSaveForm ProfileSaveWindow = new ProfileSaveForm();
                        ProfileSaveWindow.AttachProfileParameters(currentProfileConfig);
                        ProfileSaveWindow.ShowDialog(this);
                    }
                }
                else
                {
                    if (bProfileWasChanged)
                    {
                        if (MessageBoxEx.Show("Вы желаете сохранить изменения в данном профиле?", "Сохранение профиля", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            if (!currentProfileConfig.WriteProfile())
                            {
                                MessageBoxEx.Show("Не удалось сохранить профиль!", "Ошибка сохранения профиля");
                            }
                        }
                    }
                }
            }
            // Reached after success and after any profile prompts.
            this.Close();
        }

        private void button14_Click(object sender, EventArgs e)
        {
            SignatureMaster.SelectedIndex--;
        }

        private void button12_Click(object sender, EventArgs e)
        {
            // With a saved profile selected, jumps straight to the file-name page (index 2);
            // otherwise advances one page.
            if (profileListComboBox.SelectedIndex != 0)
            {
                SignatureMaster.SelectedIndex = 2;
            }
            else
            {
                SignatureMaster.SelectedIndex++;
            }
        }

        private void button5_Click(object sender, EventArgs e)
        {
            SignatureMaster.SelectedIndex--;
        }

        private void button11_Click(object sender, EventArgs e)
        {
            SignatureMaster.SelectedIndex++;
        }
        /// <summary>
        /// Stops the three selection handlers from copying into each other forever. After one copy,
        /// the next handler finds all indexes equal and does nothing.
        /// </summary>
        private bool ProfileSelectedIndexesAreEqual()
        {
            if (profileListComboBox.SelectedIndex == profileListComboBox2.SelectedIndex &&
                profileListComboBox.SelectedIndex == profileListComboBox3.SelectedIndex)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Assignments run right to left. When the user picks in list 3, list 2 changes first, and
        /// its handler sets list 1, whose handler loads the profile once; the final assignment to
        /// list 1 then changes nothing.
        /// </summary>
        private void profileListComboBox3_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!ProfileSelectedIndexesAreEqual())
                profileListComboBox.SelectedIndex = profileListComboBox2.SelectedIndex = profileListComboBox3.SelectedIndex;
            
        }

        /// <summary>
        /// Same chain as for list 3. Setting list 3 leads to list 1 being set, and the profile is
        /// loaded once through profileListComboBox_SelectedIndexChanged.
        /// </summary>
        private void profileListComboBox2_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!ProfileSelectedIndexesAreEqual())
                profileListComboBox.SelectedIndex = profileListComboBox3.SelectedIndex = profileListComboBox2.SelectedIndex;
            
        }
        /// <summary>
        /// Обработка изменения значения в списке профилей 
        /// </summary>
        private void profileListComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // When the user picks in list 1, list 3 and then list 2 are updated. Their handlers
            // find the indexes equal, so the profile is loaded only here.
            if (!ProfileSelectedIndexesAreEqual())
                profileListComboBox2.SelectedIndex = profileListComboBox3.SelectedIndex = profileListComboBox.SelectedIndex;
            
            // Index 0 is "new profile". Only a saved profile shows the "save as new profile"
            // checkbox and clears bProfileWasChanged.
            if (profileListComboBox.SelectedIndex != 0)
            {
                saveNewProfileCheckBox.Visible = true;
                bProfileWasChanged = false;
            }
            else
            {
                saveNewProfileCheckBox.Visible = false;
            }
            // Загрузим настройки выбранного профиля
            SignatureMasterTreeHandler.ReadProfileFromBase(ref currentProfileConfig, ref profileListComboBox);
            
            // Установим заранее обусловленные параметры подписи
            // Under Mono, expanding nodes scrolls the tree's window and waits for an X event that the
            // loading window's thread can take first; inside BeginUpdate/EndUpdate nothing is scrolled.
            certificatesTree.BeginUpdate();
            // Must follow ReadProfileFromBase so that strUserCert holds the loaded profile's
            // certificate. The text box below mirrors that value.
            SignatureMasterTreeHandler.ApplyCertIdFromProfile(ref currentProfileConfig.signatureParams.strUserCert, ref certificatesTree, ref bCertificateWasSelected, ref userStoreAddress);
            certificatesTree.EndUpdate();
            selectedCertIdTextBox.Text = currentProfileConfig.signatureParams.strUserCert;

            if (iSignatureType > 0)
            {
                // Мы работаем с заверяющей подписью
                sigFileName.ReadOnly = true;
                sigFileFolder.ReadOnly = true;
                sigFileMask.ReadOnly = true;
                attachedSignatureCheckbox.Enabled = false;
                base64CheckBox.Enabled = false;
            }
            else
            {
                // Only plain signing loads the format, mask and folder from the profile. For types
                // 1 and 2 the name and folder keep what InitializeMaster set.
                attachedSignatureCheckbox.Checked = currentProfileConfig.signatureParams.bUseAttachedSignature;
                base64CheckBox.Checked = currentProfileConfig.signatureParams.bUseBase64;

                sigFileMask.Text = currentProfileConfig.signatureParams.strSignatureFileMask;
                // A mask without a dot gets one prepended, and the profile is written at once.
                // Example: "sig" becomes ".sig"; an empty mask becomes ".".
                if (sigFileMask.Text.IndexOf(".") == -1)
                {
                    MessageBoxEx.Show("В профиле указано неверное расширение файлов подписи. Запись профиля будет скорректирована", "Ошибка параметров профиля");
                    sigFileMask.Text = "." + sigFileMask.Text;
                    currentProfileConfig.signatureParams.strSignatureFileMask = sigFileMask.Text;
                    if (!currentProfileConfig.WriteProfile())
                    {
                        MessageBoxEx.Show("Не удалось скорректировать параметры профиля", "Ошибка параметров профиля");
                    }
                }
                
                if (strFileName != "")
                {
                    // Example: "C:\d\doc.txt" with ".sig" gives "doc.txt.sig".
                    sigFileName.Text = strFileName.Substring(strFileName.LastIndexOf("\\") + 1) + sigFileMask.Text;
                }
                else
                {
                    // This only reports; the form is not closed here.
                    MessageBoxEx.Show("Передано пустое имя обрабатываемого файла. Мастер будет закрыт", "Ошибка входных параметров");
                }

                // The signature goes next to the source file. Example: "C:\d\doc.txt" gives the
                // folder "C:\d\", which is locked along with both browse buttons.
                if (iResultFolderMode == (int)ApplicationConfiguration.ResultFolderModes.UseSrcFileFolder)
                {
                    // Новый стиль создания привязанной подписи. Файл с подписью добавляется к исходному файлу.
                    this.sigFileFolder.Text = this.strFileName.Substring(0, this.strFileName.LastIndexOf("\\") + 1);
                    this.sigFileFolder.ReadOnly = true;
                    bSaveFolderToProfile = false;
                    browseResultFolderButton.Enabled = false;
                    browseResultFileButton.Enabled = false;
                }
                else
                {
                    // Старый стиль создания привязанной подписи. Файл с подписью размещается в папке для подписанных файлов из профиля или в новой.
                    ProfileFolderLoader folderLoader = new ProfileFolderLoader(this);
                    // In other modes ProfileFolderLoader fills sigFileFolder from the profile by
                    // ref.
                    folderLoader.LoadResultFilesFolder(ref currentProfileConfig, ref sigFileFolder, "электронных цифровых подписей");
                }

                // Applied after the profile values so that they override them, and the checkbox is
                // locked.
                if (this.bForceUseBase64)
                {
                    base64CheckBox.Checked = this.bForceUseBase64;
                    this.base64CheckBox.Enabled = false;
                }
                if (this.bForceUseAttachedSignature)
                {
                    attachedSignatureCheckbox.Checked = this.bForceUseAttachedSignature;
                    this.attachedSignatureCheckbox.Enabled = false;
                }
            }
            // A saved profile sends the wizard straight to the file-name page. The Selected event
            // then runs the checks of both earlier pages; a new profile starts at page 0.
            if (profileListComboBox.SelectedIndex == 0)
            {
                SignatureMaster.SelectedIndex = 0;
            }
            else
            {
                SignatureMaster.SelectedIndex = 2;
            }
        }

        /// <summary>
        /// Обработка изменения выбранного шага в мастере выборов
        /// </summary>
        private void SignatureMaster_Selected(object sender, TabControlEventArgs e)
        {
            // Runs on every tab change, including steps back. Index 1 runs the certificate check
            // and index 2 runs both checks. A failed certificate check sets index 0, so the second
            // check is skipped.
            if (SignatureMaster.SelectedIndex > 0)
            {
                // Перешли вперед по мастеру. Это обработка смены вкладки с 1 на 2
                if (!SignatureMasterTreeHandler.CertSelectionPageLeft(ref bCertificateWasSelected, ref currentProfileConfig, ref bProfileWasChanged, 
                    ref currentProfileConfig.signatureParams.strUserCert, selectedCertIdTextBox.Text, 
                    ref certificatesTree, ref userStoreAddress))
                    SignatureMaster.SelectedIndex = 0;
            }
            if (SignatureMaster.SelectedIndex > 1)
            {
                    // Перешли вперед по мастеру. Это обработка смены вкладки со 2 на 3
                    if (!SigTypeAndFormatPageLeft())
                        SignatureMaster.SelectedIndex = 1;
            }

        }

        private void SignatureMasterPage2_Enter(object sender, EventArgs e)
        {
            // Fills the tree only while it is empty, so returning to the first page keeps the
            // user's selection.
            if (certificatesTree.Nodes.Count == 0)
            {
                SignatureMasterTreeHandler.ApplyCertIdFromProfile(ref currentProfileConfig.signatureParams.strUserCert, ref certificatesTree, ref bCertificateWasSelected, ref userStoreAddress);
            }
            certificatesTree.Focus();
        }

        private void certificatesTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Level-1 nodes hold certificate ids, level-0 nodes are stores, and empty text is
            // ignored.
            if ((certificatesTree.SelectedNode != null) && (certificatesTree.SelectedNode.Text != null) && (certificatesTree.SelectedNode.Text != ""))
            {
                if (certificatesTree.SelectedNode.Level == 1)
                {
                    selectedCertIdTextBox.Text = certificatesTree.SelectedNode.Text;
                    bCertificateWasSelected = true;
                    return;
                }
                else
                {
                    if (certificatesTree.SelectedNode.Level == 0)
                    {
                        // Selecting a store clears the selection and does not touch the id box.
                        certificatesTree.SelectedNode = null;
                        return;
                    }
                    else
                    {
                        // A deeper node is replaced by its parent. This raises AfterSelect again,
                        // which then takes the level-1 branch.
                        certificatesTree.SelectedNode = certificatesTree.SelectedNode.Parent;
                    }
                }
            }
        }

        /// <summary>
        /// Returns false only when the user cancels. With a loaded, unchanged profile, differing
        /// checkboxes prompt: "Yes" copies them into the profile and marks it changed, "No"
        /// restores the profile values and proceeds, and "Cancel" restores them and stays.
        /// Otherwise the checkboxes are copied silently.
        /// </summary>
        private bool SigTypeAndFormatPageLeft()
        {
            if (currentProfileConfig.strProfileName != "" && currentProfileConfig.iProfileType != -1 && !bProfileWasChanged)
            {
                if ((attachedSignatureCheckbox.Checked != currentProfileConfig.signatureParams.bUseAttachedSignature || base64CheckBox.Checked != currentProfileConfig.signatureParams.bUseBase64) && !bProfileWasChanged)
                {
                    DialogResult dialogResult = MessageBoxEx.Show("Вы уверены, что хотите изменить настройки данного профиля?", "Изменение типа подписи или формата ее сохранения", MessageBoxButtons.YesNoCancel);
                    if (dialogResult == DialogResult.Yes)
                    {
                        currentProfileConfig.signatureParams.bUseAttachedSignature = attachedSignatureCheckbox.Checked;
                        currentProfileConfig.signatureParams.bUseBase64 = base64CheckBox.Checked;
                        bProfileWasChanged = true;
                    }
                    else
                    {
                        attachedSignatureCheckbox.Checked = currentProfileConfig.signatureParams.bUseAttachedSignature;
                        base64CheckBox.Checked = currentProfileConfig.signatureParams.bUseBase64;
                        if (dialogResult == DialogResult.Cancel)
                        {
                            return false;
                        }
                    }
                }
            }
            else
            {
                currentProfileConfig.signatureParams.bUseAttachedSignature = attachedSignatureCheckbox.Checked;
                currentProfileConfig.signatureParams.bUseBase64 = base64CheckBox.Checked;
            }
            return true;
        }

        private void browseResultFolderButton_Click(object sender, EventArgs e)
        {
            // Uses the same folder chooser as a click in the folder box, including its read-only
            // guard.
            this.sigFileFolder_Click(sender, e);
        }

        /// <summary>
        /// Returns false for an empty folder or name, or on "Cancel". With a loaded, unchanged
        /// profile, a different mask, or a different folder (except in source-folder mode),
        /// prompts. "Yes" stores both values and marks the profile changed, "No" proceeds with the
        /// edits without storing them, and "Cancel" restores mask and folder from the profile.
        /// </summary>
        private bool FileNameSelectionPageLeft()
        {                        
            if (sigFileFolder.Text == "")
            {
                MessageBoxEx.Show("Пожалуйста, выберите папку для сохранения полученной подписи.", "Ошибка параметров профиля");
                return false;
            }
            if (sigFileName.Text == "")
            {
                MessageBoxEx.Show("Пожалуйста, введите имя файла для сохранения полученной подписи.", "Ошибка параметров профиля");
                return false;
            }

            if (currentProfileConfig.strProfileName != "" && currentProfileConfig.iProfileType != -1 && !bProfileWasChanged)
            {
                if (sigFileMask.Text != currentProfileConfig.signatureParams.strSignatureFileMask || (iResultFolderMode != (int)ApplicationConfiguration.ResultFolderModes.UseSrcFileFolder && currentProfileConfig.signatureParams.strSignatureFolder != sigFileFolder.Text))
                {
                    DialogResult dialogResult = MessageBoxEx.Show("Вы уверены, что хотите изменить настройки данного профиля?", "Изменение типа подписи или формата ее сохранения", MessageBoxButtons.YesNoCancel);
                    if (dialogResult == DialogResult.Yes)
                    {
                        currentProfileConfig.signatureParams.strSignatureFileMask = sigFileMask.Text;
                        currentProfileConfig.signatureParams.strSignatureFolder = sigFileFolder.Text;
                        bProfileWasChanged = true;
                    }
                    else
                    {
                        if (dialogResult == DialogResult.Cancel)
                        {
                            sigFileMask.Text = currentProfileConfig.signatureParams.strSignatureFileMask;
                            sigFileFolder.Text = currentProfileConfig.signatureParams.strSignatureFolder;
                            return false;
                        }
                    }
                }
            }
            else
            {
                currentProfileConfig.signatureParams.strSignatureFileMask = sigFileMask.Text;
                currentProfileConfig.signatureParams.strSignatureFolder = sigFileFolder.Text;
            }            
            return true;
        }

        /// <summary>
        /// Prepends a missing dot while the user types. Setting Text and each AppendText raise this
        /// handler again; those nested calls find a dot or empty text and only rebuild the name.
        /// Example: "p7s" becomes ".p7s" and the name "doc.txt.p7s".
        /// </summary>
        private void sigFileMask_TextChanged(object sender, EventArgs e)
        {
            if (sigFileMask.Text != "" && sigFileMask.Text.IndexOf(".") == -1)
            {
                string strMask = sigFileMask.Text;
                sigFileMask.Text = "";
                sigFileMask.AppendText(".");
                sigFileMask.AppendText(strMask);
            }
            sigFileName.Text = strFileName.Substring(strFileName.LastIndexOf("\\") + 1) + sigFileMask.Text;
        }

        /// <summary>
        /// Stores (level 0) are refused. A level-1 node is used as is, and a deeper node's parent
        /// supplies the certificate id.
        /// </summary>
        private void ShowFullCertInfo_Click(object sender, EventArgs e)
        {
            if (certificatesTree.SelectedNode != null)
            {
                if (certificatesTree.SelectedNode.Level == 0)
                {
                    MessageBoxEx.Show("В списке выбрано хранилище сертификатов. Показ полной информации о сертификате невозможен", "Ошибка показа полной информации о сертификате", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                else
                {
                    TreeNode CertIdNode;
                    if (certificatesTree.SelectedNode.Level == 1)
                    {
                        CertIdNode = certificatesTree.SelectedNode;
                    }
                    else
                    {
                        CertIdNode = certificatesTree.SelectedNode.Parent;
                    }
                    try
                    {
                        EosPKI.ShowCert2(CertIdNode.Text);
                    }
                    catch (Exception ex)
                    {
                        // An error message containing "NEED" gets the specific "missing from
                        // store" text; any other error is shown with its message.
                        if (ex.Message.IndexOf("NEED") != -1)
                        {
                            MessageBoxEx.Show("Не удалось показать полную информацию о сертификате, так как он отсутствует в выбранном хранилище сертификатов получателей!");
                        }
                        else
                        {
                            MessageBoxEx.Show("Не удалось показать полную информацию о сертификате! Сообщение об ошибке: " + ex.Message, "Ошибка показа информации о сертификате");
                        }
                    }
                }
            }
            else
            {
                MessageBoxEx.Show("Пожалуйста, выберите сертификат из представленного списка", "Ошибка идентификатора сертификата");
            }
        }

        private void sigFileFolder_Click(object sender, EventArgs e)
        {
            // Locked by a fixed result path, source-folder mode or countersigning.
            if (this.sigFileFolder.ReadOnly) return;
            string strSelectionMessage = "Выберите папку для сохранения полученных цифровых подписей:";
            string strResultFolder = "";
            string strDefaultFolder = "";
            if (this.sigFileFolder.Text != "")
            {
                strDefaultFolder = this.sigFileFolder.Text;
            }
            else
            {
                // With an empty folder box, the chooser starts in the source file's folder,
                // including the trailing backslash.
                strDefaultFolder = this.strFileName.Substring(0, this.strFileName.LastIndexOf("\\") + 1);
            }
            ProfileFolderLoader folderLoader = new ProfileFolderLoader(this);
            folderLoader.SelectFileFolder(strSelectionMessage, strDefaultFolder, out strResultFolder);
            // An empty result means the chooser was dismissed, and the current folder is kept.
            if (string.IsNullOrEmpty(strResultFolder) || (sigFileFolder.ReadOnly)) return;
            sigFileFolder.Text = strResultFolder;
        }

        private void SettingsButton_Click(object sender, EventArgs e)
        {
            ContextMenuHandlerConfiguration settingWindow = new ContextMenuHandlerConfiguration();
            settingWindow.ShowDialog(this);
            // Store lists are reread after the settings dialog, so the tree handler works with the
            // new addresses.
            this.userStoreAddress = settingWindow.CurrentConfiguration.UserStoreAddressList;
            this.verifyStoreAddress = settingWindow.CurrentConfiguration.VerifyStoreAddressList;
            // Re-runs the whole initialization with the currently selected profile name, or "" for
            // a new one, which initializes the COM objects again and rebuilds the tree handler.
            InitializeMaster(this.profileListComboBox.SelectedIndex != 0 ? this.profileListComboBox.Items[this.profileListComboBox.SelectedIndex].ToString() : "",
                        this.iSignatureType, this.bSilentMode, this.bForceUseAttachedSignature, this.bForceUseBase64, this.iResultFolderMode);
            // Called explicitly because InitializeMaster may set the same index, which raises no
            // change event, and the tree must be reloaded with the new handler.
            profileListComboBox_SelectedIndexChanged(null, null);
        }

        private void refreshUserButton_Click(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;
            // Rebuilds the tree from the stores and then expands every top-level store node.
            SignatureMasterTreeHandler.RefreshCertStoresAndCertsTree(ref certificatesTree, false);
            foreach (TreeNode node in certificatesTree.Nodes)
            {
                node.Expand();
            }
            this.Cursor = Cursors.Default;
        }

        private void browseResultFile_Click(object sender, EventArgs e)
        {
            string strSelectionMessage = "Выберите файл для сохранения полученной цифровой подписи:";
            string strResultFolder = "";
            string strDefaultFolder = "";
            if (this.sigFileFolder.Text != "")
            {
                strDefaultFolder = this.sigFileFolder.Text;
            }
            else
            {
                strDefaultFolder = this.strFileName.Substring(0, this.strFileName.LastIndexOf("\\") + 1);
            }
            string strSelectedFileName = "";
            ProfileFolderLoader folderLoader = new ProfileFolderLoader(this);
            folderLoader.SelectFileName(strSelectionMessage, strDefaultFolder, out strResultFolder, out strSelectedFileName);
            // The folder is taken only while the folder box is editable; the file name is taken
            // whenever one was chosen.
            if (!string.IsNullOrEmpty(strResultFolder) && (!sigFileFolder.ReadOnly)) sigFileFolder.Text = strResultFolder;
            if (!string.IsNullOrEmpty(strSelectedFileName)) sigFileName.Text = strSelectedFileName;
        }
        private void SignForm_GotFocus(object sender, EventArgs e)
        {
            // TopMost is set on the first initialization only to bring the form up. Dropping it on
            // first focus stops the form from staying above other windows.
            this.TopMost = false;
        }
    }
}
