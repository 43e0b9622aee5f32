/*
 * Drives a four-page wizard that encrypts one source file for a list of recipient certificates
 * through the EOSPKILib and EOSCrypto COM components. The caller builds the form with the source
 * path and then calls InitializeMaster. That call initialises both components and fills the four
 * synchronised profile combo boxes. It then either shows the wizard or, in silent mode with a
 * named profile, calls EncryptFile at once. Every tab change runs EncryptionMaster_Selected, which
 * checks the user certificate, then the output format, then the recipient list before a later page
 * may be shown. The chosen profile lives in currentProfileConfig: page checks copy form values
 * into it, asking first when a saved, unchanged profile would be altered, and EncryptFile finally
 * offers to save it.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using EOSCrypto;
using EOSPKILib;
using Scripting;

namespace ObreTor
{
	public partial class EncryptionForm : Form
	{
		/// <summary>
		/// Set when a level-1 node of userCertificatesTree is selected; it is passed by ref to
		/// ApplyCertIdFromProfile and CertSelectionPageLeft, so those calls can change it as well.
		/// </summary>
		private bool bUserCertificateWasSelected;
		/// <summary>
		/// Counterpart for the recipient tree; in this class it is only handed by ref to
		/// ApplyCertIdFromProfile.
		/// </summary>
		private bool bRecepientCertificateWasSelected;
		/// <summary>
		/// True once the user has agreed to alter the loaded profile, or a profile entry was reset.
		/// It suppresses further confirmation questions and makes EncryptFile offer WriteProfile.
		/// It is reset to false whenever a named profile is selected.
		/// </summary>
		private bool bProfileWasChanged;
		/// <summary>
		/// Profile being edited. Each InitializeMaster call recreates it from the configured
		/// profile folder, and ReadProfileFromBase fills it when a profile is selected.
		/// </summary>
		private ProfileConfiguration currentProfileConfig;
		/// <summary>
		/// Created in InitializeMaster after both COM components are initialised. All tree and
		/// profile loading goes through it, so the handlers that use it require InitializeMaster to
		/// have run.
		/// </summary>
		private PKITreeHandler EncryptionMasterTreeHandler;
		/// <summary>
		/// When true, EncryptFile skips page validation and the success and save dialogs.
		/// InitializeMaster clears it just before opening the wizard.
		/// </summary>
		private bool bSilentMode;
		/// <summary>
		/// Set by the EncryptFile error paths. InitializeMaster checks it after a silent
		/// EncryptFile and opens the wizard so the user can correct the input.
		/// </summary>
		private bool bShowDialogOnError;
		/// <summary>
		/// Store addresses for the user certificate and for recipients. They are read from
		/// ApplicationConfiguration and replaced after the store or settings dialogs.
		/// </summary>
		private List<string> userStoreAddress;
		private List<string> encryptStoreAddress;
		/// <summary>
		/// A value of ApplicationConfiguration.ResultFolderModes passed to InitializeMaster;
		/// UseSrcFileFolder pins the output folder to the source file's folder.
		/// </summary>
		private int resultFolderMode;
		/// <summary>
		/// When true, a failed EosCrypto.Init2 is rethrown to the caller after the message box and
		/// Close.
		/// </summary>
		private bool bThrowOuterExceptions;
		/// <summary>
		/// Makes sure TopMost is raised only by the first InitializeMaster; EncryptionForm_GotFocus
		/// lowers it again.
		/// </summary>
		private bool bIsFirstInit = true;
		/// <summary>
		/// The COM objects are created with the form but only become usable after Init/Init2 in
		/// InitializeMaster, which runs again on every InitializeMaster call.
		/// </summary>
		private EOSPKILib.PKIClass EosPKI = new EOSPKILib.PKIClass();
		private EOSCrypto.Crypto2Class EosCrypto = new EOSCrypto.Crypto2Class();
		/// <summary>
		/// Full path of the file to encrypt. Its folder and name are derived by cutting at the last
		/// backslash.
		/// </summary>
		private string strFileName = "";
		/// <summary>
		/// Working list of recipient certificate IDs, kept in step with the nodes of
		/// selectedRecepientsCertificatesTree; EncryptFile builds the recipient dictionary from it.
		/// </summary>
		public List<string> strNewRecepientCertificatesList = new List<string>(0);
		/// <summary>
		/// Full output path. When it is given, the name and folder fields are locked. After a
		/// successful encryption it holds the written file and, being public, is readable by the
		/// caller.
		/// </summary>
		public string strResultFileName = "";
		/// <summary>
		/// Whether FileNameSelectionPageLeft may copy the chosen folder into the profile. It is
		/// false when the folder comes from the source file, from the caller or from silent mode.
		/// </summary>
		private bool bSaveFolderToProfile = true;

		/// <summary>
		/// Only stores the parameters and the store lists; neither COM component is initialised
		/// until InitializeMaster is called.
		/// </summary>
		public EncryptionForm(string strFileName, string strResultFileName, bool bThrowOuterExceptions)
		{
			// Прочитать конфигурацию
			ApplicationConfiguration localConfiguration = new ApplicationConfiguration();

			// Создать новую форму
			InitializeComponent();

			// Установить параметры по-умолчанию
			this.strFileName = strFileName;
			this.userStoreAddress = localConfiguration.UserStoreAddressList;
			this.encryptStoreAddress = localConfiguration.EncryptStoreAddressList;
			this.strResultFileName = strResultFileName;
			this.bThrowOuterExceptions = bThrowOuterExceptions;
		}

		// Инициализировать мастер шифрования
		public bool InitializeMaster(string strSelectedProfileName, bool bSilentMode, int resultFolderMode)
		{
			// Прочитать конфигурацию
			ApplicationConfiguration localConfiguration = new ApplicationConfiguration();

			// Инициализировать поиск сертификатов и закрытых ключей
			if ((strFileName == "") || (localConfiguration.ProfileFolder == ""))
			{
				// Without a source path or a profile folder the form is not initialised at all.
				return false;
			}

			// Заполнить список доступных профилей
			this.resultFolderMode = resultFolderMode;
			currentProfileConfig = new ProfileConfiguration(localConfiguration.ProfileFolder);

			// Инициализация компонент криптографии
			try
			{
				// The init string comes from the application configuration. A failure here closes
				// the form and returns false; it is not rethrown, whatever bThrowOuterExceptions
				// says.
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
				EosCrypto.Init2(localConfiguration.CryptoInitString);
			}
			catch (System.Runtime.InteropServices.COMException exc)
			{
				MessageBoxEx.Show("Не удалось инициализировать EosCrypto! Сообщение об ошибке: " + exc.Message, "Ошибка инициализации компонент");
				Close();
				if (bThrowOuterExceptions)
				{
					throw exc;
				}
				return false;
			}

			// Создать основной объект работы с деревьями
			EncryptionMasterTreeHandler = new PKITreeHandler(EosPKI, (int)ProfileConfiguration.ProfileTypes.EncryptProfile);

			// Only encrypt-type profiles are offered. Index 0 of every combo is the "new profile"
			// entry from the designer, so profile k sits at combo index k + 1 when names are
			// appended in order. For example, profiles A and B with B requested give selectedIndex
			// 2.
			List<ProfileConfiguration.ProfileIndex> availableProfles = currentProfileConfig.GetProfileListByType((int)ProfileConfiguration.ProfileTypes.EncryptProfile);
			int selectedIndex = -1;
			for (int k = 0; k < availableProfles.Count; k++)
			{
				// Names already in the first combo are not added again, so a repeated
				// InitializeMaster from SettingsButton_Click leaves the lists unchanged.
				if (!profileListComboBox.Items.Contains(availableProfles[k].strProfileName))
				{	
					profileListComboBox.Items.Add(availableProfles[k].strProfileName);
					profileListComboBox2.Items.Add(availableProfles[k].strProfileName);
					profileListComboBox3.Items.Add(availableProfles[k].strProfileName);
					profileListComboBox4.Items.Add(availableProfles[k].strProfileName);
				}
				if (strSelectedProfileName == availableProfles[k].strProfileName)
				{
					selectedIndex = k + 1;
				}
			}

			// Setting SelectedIndex raises profileListComboBox_SelectedIndexChanged only when the
			// index actually changes; that handler loads the profile and chooses the start page.
			// An unknown or empty name falls back to the new-profile entry.
			if (selectedIndex == -1)
			{
				profileListComboBox.SelectedIndex = 0;
			}
			else
			{
				profileListComboBox.SelectedIndex = selectedIndex;
			}

			// Установить параметры контекстного меню
			this.userCertificatesTree.ContextMenu = new ContextMenu();
			// Each call installs fresh ContextMenu objects, so a repeated InitializeMaster does
			// not stack duplicate items on the trees.
			MenuItem showFullUserCertInfo = new MenuItem("Показать полную информацию о сертификате");
			showFullUserCertInfo.Click += new EventHandler(ShowFullUserCertInfo_Click);
			
			if (!userCertificatesTree.ContextMenu.MenuItems.Contains(showFullUserCertInfo))
			{
				userCertificatesTree.ContextMenu.MenuItems.Add(showFullUserCertInfo);
			}

			// The recipient source tree offers two actions: adding a certificate to the selection
			// and showing its full information.
			this.recepientCertificatesTree.ContextMenu = new ContextMenu();
			MenuItem addCertificateToSelected = new MenuItem("Добавить сертификат в список получателей");
			addCertificateToSelected.Click += new EventHandler(AddCertificateToSelected_Click);

			if (!recepientCertificatesTree.ContextMenu.MenuItems.Contains(addCertificateToSelected))
			{
				recepientCertificatesTree.ContextMenu.MenuItems.Add(addCertificateToSelected);
			}

			MenuItem showFullRecepientCertInfo = new MenuItem("Показать полную информацию о сертификате");
			showFullRecepientCertInfo.Click += new EventHandler(ShowFullRecepientCertInfo_Click);

			if (!recepientCertificatesTree.ContextMenu.MenuItems.Contains(showFullRecepientCertInfo))
			{
				recepientCertificatesTree.ContextMenu.MenuItems.Add(showFullRecepientCertInfo);
			}

			// The selection tree offers removing a certificate and showing its full information.
			this.selectedRecepientsCertificatesTree.ContextMenu = new ContextMenu();

			MenuItem removeCertificateFromSelected = new MenuItem("Удалить сертификат из списка получателей");
			removeCertificateFromSelected.Click += new EventHandler(RemoveCertificateFromSelected_Click);

			if (!selectedRecepientsCertificatesTree.ContextMenu.MenuItems.Contains(removeCertificateFromSelected))
			{
				selectedRecepientsCertificatesTree.ContextMenu.MenuItems.Add(removeCertificateFromSelected);
			}

			MenuItem showFullSelectedRecepientCertInfo = new MenuItem("Показать полную информацию о сертификате");
			showFullSelectedRecepientCertInfo.Click += new EventHandler(ShowFullSelectedRecepientCertInfo_Click);

			if (!selectedRecepientsCertificatesTree.ContextMenu.MenuItems.Contains(showFullSelectedRecepientCertInfo))
			{
				selectedRecepientsCertificatesTree.ContextMenu.MenuItems.Add(showFullSelectedRecepientCertInfo);
			}

			this.bSilentMode = bSilentMode;

			// Установить стандартное имя файла результата
			if (resultFolderMode == (int)ApplicationConfiguration.ResultFolderModes.UseSrcFileFolder)
			{
				// The folder part keeps its trailing backslash: C:\data\report.doc gives C:\data\.
				// In this mode the folder can be neither edited nor saved to the profile.
				this.encFileFolder.Text = strFileName.Substring(0, strFileName.LastIndexOf("\\") + 1);
				this.encFileFolder.ReadOnly = true;
				this.bSaveFolderToProfile = false;
				this.browseResultFolderButton.Enabled = false;
				this.browseResultFileButton.Enabled = false;
			}
			else
			{
				// Otherwise the folder and extension come from the profile loaded by the combo
				// selection above.
				this.encFileFolder.Text = this.currentProfileConfig.encryptionParams.strEncryptedContainerFolder;
				this.encFileFolder.ReadOnly = false;
				this.bSaveFolderToProfile = true;
				this.browseResultFileButton.Enabled = true;
				this.browseResultFolderButton.Enabled = true;
				this.encFileMask.Text = this.currentProfileConfig.encryptionParams.strEncryptedContainerFileMask;
			}

			// Если указано имя выходного файла, заблокировать изменение папки
			if (strResultFileName != "")
			{
				bSaveFolderToProfile = false;
				// The caller's path is split at its last backslash, and every output control is
				// locked. For example, D:\out\a.enc gives the name a.enc and the folder D:\out\.
				encFileName.Text = strResultFileName.Substring(strResultFileName.LastIndexOf("\\") + 1);
				encFileFolder.Text = strResultFileName.Substring(0, strResultFileName.LastIndexOf("\\") + 1);
				encFileName.ReadOnly = true;
				encFileFolder.ReadOnly = true;
				encFileMask.ReadOnly = true;
				this.browseResultFolderButton.Enabled = false;
				this.browseResultFileButton.Enabled = false;
			}

			// Если "молчащий режим", сразу подписать, если надо - вызвать форму
			if (bSilentMode)
			{
				// Silent runs never write the folder back to the profile.
				bSaveFolderToProfile = false;
				if (strResultFileName == "")
				{
					// Without a target, a unique temporary name is reserved: GetTempFileName
					// creates an empty file, which is deleted at once so that only its name is
					// used. The output becomes that name plus the extension in the temp folder,
					// e.g. tmp1A.tmp.enc. Because this assigns the field, later code treats the
					// result name as caller-supplied.
					strResultFileName = System.IO.Path.GetTempFileName();
					System.IO.File.Delete(strResultFileName);

					encFileMask.Enabled = false;
					encFileName.Text = System.IO.Path.GetFileName(strResultFileName) + encFileMask.Text;
					encFileName.ReadOnly = true;
					encFileFolder.Text = System.IO.Path.GetDirectoryName(strResultFileName);
					encFileFolder.ReadOnly = true;
				}

				// Index 0 means no saved profile matched the requested name, so the wizard is
				// shown modally in non-silent mode instead.
				if (profileListComboBox.SelectedIndex == 0)
				{
					// LoadFormHandler.StopThread is called before each dialog opened here, and
					// once more at the end.
					LoadFormHandler.StopThread();
					if (bIsFirstInit)
					{
						this.TopMost = true;
						this.bIsFirstInit = false;
					}
					this.bSilentMode = false;
					ShowDialog();
				}
				else
				{
					// A false result (a declined overwrite, or a failed cleanup after a copy
					// error) ends initialisation. Other failures return true with
					// bShowDialogOnError set.
					if (!EncryptFile())
					{
						return false;
					}
				}

				// After a silent attempt that failed, the wizard opens with the fields unlocked so
				// the user can correct them and retry. bSilentMode is still true here only if no
				// dialog was shown above.
				if (bShowDialogOnError && this.bSilentMode)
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

			// Returns true also after the wizard has been shown and closed, whatever happened
			// inside it.
			LoadFormHandler.StopThread();
			if (bIsFirstInit)
			{
				this.TopMost = true;
				this.bIsFirstInit = false;
			}
			return true;
		}

		// Move-Right and Move-Left actions
		private void button6_Click(object sender, EventArgs e)
		{
			EncryptionMaster.SelectedIndex--;
		}

		/// <summary>
		/// Next on the user-certificate page. The tab change raises EncryptionMaster_Selected,
		/// which may move back if validation fails.
		/// </summary>
		private void button7_Click(object sender, EventArgs e)
		{
			EncryptionMaster.SelectedIndex++;
		}

		private void button13_Click(object sender, EventArgs e)
		{
			EncryptionMaster.SelectedIndex--;
		}
		private void button9_Click(object sender, EventArgs e)
		{
			EncryptionMaster.SelectedIndex++;
		}

		/// <summary>
		/// Back on the recipient page.
		/// </summary>
		private void button11_Click(object sender, EventArgs e)
		{
			EncryptionMaster.SelectedIndex--;
		}
		/// <summary>
		/// Next on the recipient page; button12 is also the form's AcceptButton, so pressing Enter
		/// moves forward as well.
		/// </summary>
		private void button12_Click(object sender, EventArgs e)
		{
			EncryptionMaster.SelectedIndex++;
		}

		private void button14_Click(object sender, EventArgs e)
		{
			EncryptionMaster.SelectedIndex--;
		}
		private void button15_Click(object sender, EventArgs e)
		{
			EncryptionMaster.SelectedIndex++;
		}

		/// <summary>
		/// Back from the file-name page.
		/// </summary>
		private void button16_Click(object sender, EventArgs e)
		{
			EncryptionMaster.SelectedIndex--;
		}

		/// <summary>
		/// Validates the file-name page before encryption. When the caller gave no result name, it
		/// also reconciles the extension and folder with the profile. A false return keeps the user
		/// on the page.
		/// </summary>
		private bool FileNameSelectionPageLeft()
		{
			// Удалить пробелы в начале и конце
			encFileFolder.Text = encFileFolder.Text.Trim(new char[] { ' ' });
			// Only spaces are trimmed; tabs and other whitespace stay.
			encFileName.Text = encFileName.Text.Trim(new char[] { ' ' });

			// Проверить наличие имени файла в фокусе
			if (encFileFolder.Text == "")
			{
				MessageBoxEx.Show("Пожалуйста, выберите папку для сохранения полученного файла зашифрованного контейнера.", "Ошибка параметров профиля");
				return false;
			}

			// Проверить наличие имени файла в фокусе
			if (encFileName.Text == "")
			{
				MessageBoxEx.Show("Пожалуйста, введите имя файла для сохранения полученного файла зашифрованного контейнера.", "Ошибка параметров профиля");
				return false;
			}

			// Проверить корректность имени
			char[] forbiddenChars = new char[] { '*', '?', '<', '>', '/', '|', ':', '\\', '\"' };
			string errCharSet = "";
			// The distinct list feeds both IndexOfAny and the message text. The array already has
			// no repeats, so the message lists all nine characters once.
			List<char> distinctForbiddenChars = new List<char>();
			foreach (char c in forbiddenChars)
			{
				bool bAlreadyExists = (distinctForbiddenChars.FindIndex(delegate(char x) { return c == x; }) != -1);

				if (!bAlreadyExists)
				{
					distinctForbiddenChars.Add(c);
				}
			}

			foreach (char c in distinctForbiddenChars)
			{
				errCharSet += c.ToString();
			}

			// Only the name is checked, because the folder necessarily contains backslashes and a
			// drive colon.
			if (encFileName.Text.IndexOfAny(distinctForbiddenChars.ToArray()) != -1)
			{
				MessageBoxEx.Show(string.Format("Имя файла не может содержать следующие символы: {0}.\r\nПожалуйста, введите корректное имя файла", errCharSet), "Ошибка ввода имени файла", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			// Разрешить последующие действия
			if (strResultFileName == "")
			{
				// Если профиль не определен, или определен, но его редактирование запрещено - выдать диалог редактирования профиля
				// В противном случае сохранить изменения явно
				if ((currentProfileConfig.strProfileName != "") && (currentProfileConfig.iProfileType != -1) && !bProfileWasChanged)
				{
					// For a saved profile not yet changed, a different extension always asks. A
					// different folder asks only when the global mode is not UseSrcFileFolder;
					// that mode is read from a fresh ApplicationConfiguration, not from
					// resultFolderMode.
					if ((encFileMask.Text != currentProfileConfig.encryptionParams.strEncryptedContainerFileMask) ||
						((new ApplicationConfiguration().ResultFolderMode != ApplicationConfiguration.ResultFolderModes.UseSrcFileFolder) &&
							(currentProfileConfig.encryptionParams.strEncryptedContainerFolder != encFileFolder.Text)))
					{
						DialogResult result = MessageBoxEx.Show("Вы уверены, что хотите изменить настройки данного профиля?",
							"Изменение типа подписи или формата ее сохранения", MessageBoxButtons.YesNoCancel, MessageBoxIcon.None);

						// Yes writes the values into the profile (the folder only if
						// bSaveFolderToProfile) and marks it changed. No keeps the profile but
						// still continues with the form values for this file. Cancel restores both
						// fields from the profile and stays on the page.
						if (result == DialogResult.Yes)
						{
							currentProfileConfig.encryptionParams.strEncryptedContainerFileMask = encFileMask.Text;
							if (bSaveFolderToProfile)
							{
								currentProfileConfig.encryptionParams.strEncryptedContainerFolder = encFileFolder.Text;
							}
							bProfileWasChanged = true;
						}
						else if (result == DialogResult.Cancel)
						{
							encFileMask.Text = currentProfileConfig.encryptionParams.strEncryptedContainerFileMask;
							encFileFolder.Text = currentProfileConfig.encryptionParams.strEncryptedContainerFolder;
							return false;
						}
					}
				}
				else
				{
					// A new or already changed profile takes the form values without asking.
					currentProfileConfig.encryptionParams.strEncryptedContainerFileMask = encFileMask.Text;
					currentProfileConfig.encryptionParams.strEncryptedContainerFolder = encFileFolder.Text;
				}
			}

			return true;
		}

		/// <summary>
		/// Finish button. The result is ignored here because EncryptFile closes the form itself on
		/// success.
		/// </summary>
		private void button17_Click(object sender, EventArgs e)
		{
			EncryptFile();
		}

		/// <summary>
		/// Runs the encryption in this order: validate (unless silent), set the user stores, fetch
		/// the user certificate into a temp file, set the recipient stores, register the
		/// certificate with EosCrypto, copy the source to the target path, and encrypt that copy
		/// with EncryptMulty. Most failures unlock the output controls, set bShowDialogOnError and
		/// return true, so a silent InitializeMaster opens the wizard. False is returned on a
		/// declined overwrite and on copy failures.
		/// </summary>
		private bool EncryptFile()
		{
			// Убедиться, что пользователь правильно выбрал все данные
			if (!bSilentMode && !FileNameSelectionPageLeft())
			{
				// The output controls are unlocked so the user can change values that the caller
				// or silent mode had locked.
				bShowDialogOnError = true;
				encFileName.ReadOnly = false;
				encFileFolder.ReadOnly = false;
				encFileMask.ReadOnly = false;
				this.browseResultFolderButton.Enabled = true;
				this.browseResultFileButton.Enabled = true;
				return true;
			}

			// Установить хранилище сертификатов
			if (!EncryptionMasterTreeHandler.SetCurrentStore(ref userStoreAddress))
			{
				// The store settings dialog is shown, its user store list is adopted and the
				// profile is reloaded into the trees; the encryption itself is not retried.
				MessageBoxEx.Show("Не удалось установить хранилища сертификатов пользователя как рабочие! Пожалуйста, выберите другие хранилища!",
					"Ошибка установки рабочего хранилища");

				StoreConfigurationForm storeDialog = new StoreConfigurationForm();
				bool bDummy = false;
				storeDialog.InitializeForm(ref bDummy);
				storeDialog.ShowDialog(this);
				userStoreAddress = storeDialog.localConfiguration.UserStoreAddressList;
				// The handler is called directly with null arguments because the combo index did
				// not change, so no event would fire.
				profileListComboBox_SelectedIndexChanged(null, null);

				bShowDialogOnError = true;
				encFileName.ReadOnly = false;
				encFileFolder.ReadOnly = false;
				encFileMask.ReadOnly = false;
				this.browseResultFolderButton.Enabled = true;
				this.browseResultFileButton.Enabled = true;
				return true;
			}

			// Получить сертификат пользователя
			string strUserCertFileName = System.IO.Path.GetTempPath().TrimEnd(new char[] { '\\' }) + "\\tempCertFile.cer";

			// The certificate goes to a fixed name in the temp folder, e.g.
			// C:\Temp\tempCertFile.cer after the path's trailing backslash is trimmed. It is
			// fetched while the user stores are current, before the recipient stores replace them.
			try
			{
				EosPKI.GetCert(currentProfileConfig.encryptionParams.strUserCert, strUserCertFileName);
			}
			catch (System.Runtime.InteropServices.COMException exc)
			{
				MessageBoxEx.Show("Не удалось получить сертификат пользователя!\r\nСообщение об ошибке: " + exc.Message,
					"Ощибка получения сертификата пользователя");
				bShowDialogOnError = true;
				encFileName.ReadOnly = false;
				encFileFolder.ReadOnly = false;
				encFileMask.ReadOnly = false;
				this.browseResultFolderButton.Enabled = true;
				this.browseResultFileButton.Enabled = true;
				return true;
			}

			// Установить хранилище сертификатов получателей
			if (!EncryptionMasterTreeHandler.SetCurrentStore(ref encryptStoreAddress))
			{
				MessageBoxEx.Show("Не удалось установить хранилища сертификатов получателей как рабочие! Пожалуйста, выберите другие хранилища!",
					"Ошибка установки рабочего хранилища");

				StoreConfigurationForm storeDialog = new StoreConfigurationForm();
				bool bDummy = false;
				storeDialog.InitializeForm(ref bDummy);
				storeDialog.ShowDialog(this);
				// Same recovery as for the user stores, this time adopting the recipient store
				// list.
				encryptStoreAddress = storeDialog.localConfiguration.EncryptStoreAddressList;
				profileListComboBox_SelectedIndexChanged(null, null);

				bShowDialogOnError = true;
				encFileName.ReadOnly = false;
				encFileFolder.ReadOnly = false;
				encFileMask.ReadOnly = false;
				this.browseResultFolderButton.Enabled = true;
				this.browseResultFileButton.Enabled = true;
				return true;
			}

			// Добавить сертификат пользователя во временное хранилище
			ApplicationConfiguration localConfiguration = new ApplicationConfiguration();
			try
			{
				// Registers the fetched certificate file with EosCrypto under the profile's user
				// certificate ID.
				EosCrypto.SetCert(strUserCertFileName, currentProfileConfig.encryptionParams.strUserCert);
			}
			catch (System.Runtime.InteropServices.COMException exc)
			{
				MessageBoxEx.Show("Не удалось добавить сертификат пользователя во временное хранилище\r\nСообщение об ошибке: " + exc.Message,
						"Ошибка добавления сертифиакта во временное хранилище");
				bShowDialogOnError = true;
				encFileName.ReadOnly = false;
				encFileFolder.ReadOnly = false;
				encFileMask.ReadOnly = false;
				this.browseResultFolderButton.Enabled = true;
				this.browseResultFileButton.Enabled = true;
				return true;
			}

			// Сформировать список сертификатов получателей 
			Dictionary RecepientsCertificates = new Dictionary();

			// Scripting.Dictionary keys are "recipientsCount" with the count, followed by
			// "recipientCertId1", "recipientCertId2" and so on. Two recipients X and Y give count
			// 2, id1 X and id2 Y. Keys and values are object variables passed by ref, as the COM
			// Add signature requires.
			object strKeyName = "recipientsCount";
			object strKeyValue = strNewRecepientCertificatesList.Count;
			RecepientsCertificates.Add(ref strKeyName, ref strKeyValue);

			for (int k = 0; k < strNewRecepientCertificatesList.Count; k++)
			{
				strKeyName = "recipientCertId" + System.Convert.ToString(k + 1);
				strKeyValue = strNewRecepientCertificatesList[k];
				RecepientsCertificates.Add(ref strKeyName, ref strKeyValue);
			}

			// Попробовать сохранить файл зашифрованного контейнера и (или) подписанного сообщения в указанной папке
			string resultFileName = encFileFolder.Text.TrimEnd(new char[] { '\\' }) + "\\" + encFileName.Text;
			try
			{
				// The path is the folder without trailing backslashes, one backslash, then the
				// name: C:\out\ and doc.txt.enc give C:\out\doc.txt.enc. An existing file has to
				// be deleted first because File.Copy below does not overwrite.
				if (System.IO.File.Exists(resultFileName))
				{
					// Посмотреть - необходимо ли заменить существующий файл
					DialogResult result = MessageBoxEx.Show
						("Зашифрованный контейнер с таким именем файла уже существует.\r\nЖелаете, чтобы новый зашифрованный контейнер все равно сохранен под данным именем?",
						"Сохранение файла зашифрованного контейнера", MessageBoxButtons.YesNo, MessageBoxIcon.None);
					if (result == DialogResult.Yes)
					{
						System.IO.File.Delete(resultFileName);
					}
					else
					{
						// On No, the temp certificate is removed, the fields are unlocked and
						// false is returned.
						System.IO.File.Delete(strUserCertFileName);
						bShowDialogOnError = true;
						encFileName.ReadOnly = false;
						encFileFolder.ReadOnly = false;
						encFileMask.ReadOnly = false;
						this.browseResultFolderButton.Enabled = true;
						this.browseResultFileButton.Enabled = true;
						return false;
					}
				}

				// EncryptMulty receives this copy; the source path itself is never handed to it.
				System.IO.File.Copy(strFileName, resultFileName);
				System.IO.FileInfo resultfile = new System.IO.FileInfo(resultFileName);
				// The copy inherits the source attributes, so read-only is cleared. Temporary is
				// cleared with XOR only when it is set, since XOR would otherwise add it.
				resultfile.IsReadOnly = false;
				if ((System.IO.File.GetAttributes(resultFileName) & System.IO.FileAttributes.Temporary) == System.IO.FileAttributes.Temporary)
				{
					System.IO.File.SetAttributes(resultFileName,
						System.IO.File.GetAttributes(resultFileName) ^ System.IO.FileAttributes.Temporary);
				}
			}
			catch (System.IO.IOException exc)
			{
				// Interactive mode reports the error and returns false. Silent mode only removes
				// the temp certificate and returns true with bShowDialogOnError set, so the wizard
				// opens. If even that removal fails, the run ends with false.
				if (!bSilentMode)
				{
					MessageBoxEx.Show("Произошла ошибка при сохранении файла зашифрованного контейнера." +
						"\r\nСообщение об ошибке: " + exc.Message +
						"\r\nПожалуйста, выберите другое имя для файла зашифрованного контейнера",
						"Сохранение файла зашифрованного контейнера");

					System.IO.File.Delete(strUserCertFileName);
					bShowDialogOnError = true;
					encFileName.ReadOnly = false;
					encFileFolder.ReadOnly = false;
					encFileMask.ReadOnly = false;
					this.browseResultFolderButton.Enabled = true;
					this.browseResultFileButton.Enabled = true;
					return false;
				}
				else
				{
					try
					{
						System.IO.File.Delete(strUserCertFileName);
						bShowDialogOnError = true;
						encFileName.ReadOnly = false;
						encFileFolder.ReadOnly = false;
						encFileMask.ReadOnly = false;
						this.browseResultFolderButton.Enabled = true;
						this.browseResultFileButton.Enabled = true;
						return true;
					}
					catch (System.IO.IOException exc2)
					{
						MessageBoxEx.Show("Не удалось скопировать файл зашифрованного контейнера." +
							"\r\nСообщение об ошибке: " + exc2.Message +
							".\r\nРабота мастера будет прекращена",
							"Ошибка сохранения файла зашифрованного контейнера");
						return false;
					}
				}
			}

			// Создать файл зашифрованного контейнера и (или) подписанного сообщения
			try
			{
				// bUseBase64 is passed as 1 or 0. On failure, the partly written output and the
				// temp certificate are both deleted.
				EosCrypto.EncryptMulty(resultFileName, currentProfileConfig.encryptionParams.strUserCert,
					RecepientsCertificates, System.Convert.ToInt32(currentProfileConfig.encryptionParams.bUseBase64));
			}
			catch (System.Runtime.InteropServices.COMException exc)
			{
				System.IO.File.Delete(resultFileName);
				System.IO.File.Delete(strUserCertFileName);
				MessageBoxEx.Show("Не удалось создать зашифрованный контейнер с указанными параметрами!\r\nСообщение об ошибке: " + exc.Message,
					"Ошибка создания зашифрованного контейнера");

				bShowDialogOnError = true;
				encFileName.ReadOnly = false;
				encFileFolder.ReadOnly = false;
				encFileMask.ReadOnly = false;
				this.browseResultFolderButton.Enabled = true;
				this.browseResultFileButton.Enabled = true;
				return true;
			}

			// Удалить временный файл с сертификатом пользователя
			System.IO.File.Delete(strUserCertFileName);

			// Temporary is checked again, now that EncryptMulty has written the file.
			if ((System.IO.File.GetAttributes(resultFileName) & System.IO.FileAttributes.Temporary) == System.IO.FileAttributes.Temporary)
			{
				System.IO.File.SetAttributes(resultFileName,
					System.IO.File.GetAttributes(resultFileName) ^ System.IO.FileAttributes.Temporary);
			}

			// Publishes the written path through the public field.
			strResultFileName = resultFileName;

			// Сохранить параметры профиля
			if (!bSilentMode)
			{
				MessageBoxEx.Show("Зашифрованный контейнер успешно создан!", "Успешное завершение операции");
				// With the checkbox cleared, the profile is saved without recipients; the list is
				// restored after saving.
				if (!saveRecepientsToProfileCheckBox.Checked)
				{
					currentProfileConfig.encryptionParams.strRecepientCertificatesList = new List<string>(0);
				}

				// A new profile, or an explicit request to save as a new one, goes through
				// ProfileSaveForm. An existing profile that was changed is written in place with
				// WriteProfile.
				if ((currentProfileConfig.strProfileName == "") || (currentProfileConfig.iProfileType == -1) ||
					saveNewProfileCheckBox.Checked)
				{
					DialogResult result = MessageBoxEx.Show("Вы желаете сохранить данные параметры создания зашифрованного контейнера в профиле?",
						"Сохранение профиля", MessageBoxButtons.YesNo, MessageBoxIcon.None);
					if (result == DialogResult.Yes)
					{
						currentProfileConfig.iProfileType = (int)ProfileConfiguration.ProfileTypes.EncryptProfile;

						// Вызвать диалог сохранения
						ProfileSaveForm profileDialog = new ProfileSaveForm();
						profileDialog.AttachProfileParameters(currentProfileConfig);
						profileDialog.ShowDialog(this);
					}
				}
				else
				{
					if (bProfileWasChanged)
					{
						DialogResult result = MessageBoxEx.Show("Вы желаете сохранить изменения в данном профиле?",
								"Сохранение профиля", MessageBoxButtons.YesNo, MessageBoxIcon.None);
						if (result == DialogResult.Yes)
						{
							if (!currentProfileConfig.WriteProfile())
							{
								MessageBoxEx.Show("Не удалось сохранить профиль!",
									"Ошибка сохранения профиля");
							}
						}
					}
				}
				// В конце цикла установки профиля восстановить состояние идентификаторов
				currentProfileConfig.encryptionParams.strRecepientCertificatesList = strNewRecepientCertificatesList;
			}

			// Close runs in both modes; in silent mode InitializeMaster then returns true.
			Close();
			return true;
		}

		#region обработчики контекстных меню
		/// <summary>
		/// The user tree and the recipient source tree share ShowFullCertInfo_Click.
		/// </summary>
		private void ShowFullUserCertInfo_Click(object sender, EventArgs e)
		{
			ShowFullCertInfo_Click(userCertificatesTree);
		}
			
		private void ShowFullRecepientCertInfo_Click(object sender, EventArgs e)
		{
			ShowFullCertInfo_Click(recepientCertificatesTree);
		}

		/// <summary>
		/// The selection tree holds cloned certificate nodes at level 0, so any child node is
		/// mapped to its parent certificate.
		/// </summary>
		private void ShowFullSelectedRecepientCertInfo_Click(object sender, EventArgs e)
		{
			if (selectedRecepientsCertificatesTree.SelectedNode != null)
			{
				TreeNode certNode;

				if (selectedRecepientsCertificatesTree.SelectedNode.Level == 0)
				{
					certNode = selectedRecepientsCertificatesTree.SelectedNode;
				}
				else
				{
					certNode = selectedRecepientsCertificatesTree.SelectedNode.Parent;
				}

				try
				{
					// A COM message containing "NEED" is reported as the certificate being absent
					// from the recipient store.
					EosPKI.ShowCert2(certNode.Text);
				}
				catch (System.Runtime.InteropServices.COMException exc)
				{
					if (exc.Message.IndexOf("NEED") != -1)
					{
						MessageBoxEx.Show("Не удалось показать полную информацию о сертификате, так как он отсутствует в выбранном хранилище сертификатов получателей!");
					}
					else
					{
						MessageBoxEx.Show("Не удалось показать полную информацию о сертификате! Сообщение об ошибке: " + exc.Message,
							"Ошибка показа информации о сертификате");
					}
				}
			}
			else
			{
				MessageBoxEx.Show("Пожалуйста, выберите сертификат из представленного списка", "Ошибка идентификатора сертификата");
			}
		}

		/// <summary>
		/// Store trees hold stores at level 0 and certificates at level 1. A level-0 selection is
		/// refused, and deeper nodes are mapped one level up.
		/// </summary>
		private void ShowFullCertInfo_Click(TreeView currentCertificateTree)
		{
			if (currentCertificateTree.SelectedNode != null)
			{
				if (currentCertificateTree.SelectedNode.Level == 0)
				{
					// Указано хранилище сертификатов, выход
					MessageBoxEx.Show("В списке выбрано хранилище сертификатов. Показ полной информации о сертификате невозможен", "Ошибка показа полной информации о сертификате",
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}

				TreeNode certNode;

				if (currentCertificateTree.SelectedNode.Level == 1)
				{
					certNode = currentCertificateTree.SelectedNode;
				}
				else
				{
					certNode = currentCertificateTree.SelectedNode.Parent;
				}

				try
				{
					EosPKI.ShowCert2(certNode.Text);
				}
				catch (System.Runtime.InteropServices.COMException exc)
				{
					if (exc.Message.IndexOf("NEED") != -1)
					{
						MessageBoxEx.Show("Не удалось показать полную информацию о сертификате, так как он отсутствует в выбранном хранилище сертификатов получателей!");
					}
					else
					{
						MessageBoxEx.Show("Не удалось показать полную информацию о сертификате! Сообщение об ошибке: " + exc.Message,
							"Ошибка показа информации о сертификате");
					}
				}
			}
			else
			{
				MessageBoxEx.Show("Пожалуйста, выберите сертификат из представленного списка", "Ошибка идентификатора сертификата");
			}
		}

		#endregion

		#region parameters selection
		/// <summary>
		/// True only when all four combos show the same index.
		/// </summary>
		private bool ProfileSelectedIndexesAreEqual()
		{
			if ((profileListComboBox.SelectedIndex == profileListComboBox2.SelectedIndex) &&
				(profileListComboBox.SelectedIndex == profileListComboBox3.SelectedIndex) &&
				(profileListComboBox.SelectedIndex == profileListComboBox4.SelectedIndex))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Each page has its own combo, and whichever one changes pushes its index into the others.
		/// Assigning an equal index raises no event, so the chain stops once all four agree. The
		/// profile is loaded only by profileListComboBox's handler, which every change reaches.
		/// </summary>
		private void profileListComboBox4_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!ProfileSelectedIndexesAreEqual())
			{
				profileListComboBox.SelectedIndex = profileListComboBox3.SelectedIndex = profileListComboBox2.SelectedIndex = profileListComboBox4.SelectedIndex;
			}
		}

		private void profileListComboBox3_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!ProfileSelectedIndexesAreEqual())
			{
				profileListComboBox.SelectedIndex = profileListComboBox4.SelectedIndex = profileListComboBox2.SelectedIndex = profileListComboBox3.SelectedIndex;
			}
		}

		private void profileListComboBox2_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!ProfileSelectedIndexesAreEqual())
			{
				profileListComboBox.SelectedIndex = profileListComboBox3.SelectedIndex = profileListComboBox4.SelectedIndex = profileListComboBox2.SelectedIndex;
			}
		}

		/// <summary>
		/// Central profile loader. It syncs the combos, reads the profile, refills both certificate
		/// trees and the selection, and copies the format, certificate ID and extension into the
		/// controls. It then derives the default output name and folder and moves to the first page
		/// that still needs input.
		/// </summary>
		private void profileListComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!ProfileSelectedIndexesAreEqual())
			{
				profileListComboBox4.SelectedIndex = profileListComboBox3.SelectedIndex = profileListComboBox2.SelectedIndex = profileListComboBox.SelectedIndex;
			}

			// A named profile starts as unchanged and may be saved as a new one; index 0 hides
			// that option.
			if (profileListComboBox.SelectedIndex != 0)
			{
				saveNewProfileCheckBox.Visible = true;
				bProfileWasChanged = false;
			}
			else
			{
				saveNewProfileCheckBox.Visible = false;
			}

			// Загрузить профиль из базы
			EncryptionMasterTreeHandler.ReadProfileFromBase(ref currentProfileConfig, ref profileListComboBox);

			// Установить сертификаты по умолчанию
			EncryptionMasterTreeHandler.ApplyCertIdFromProfile(ref currentProfileConfig.encryptionParams.strUserCert,
				ref this.userCertificatesTree, ref bUserCertificateWasSelected, ref userStoreAddress);

			// The recipient tree gets an empty ID, so no single certificate is preselected there;
			// the profile's recipients go to the selection tree instead.
			string tempRecepientId = "";
			EncryptionMasterTreeHandler.ApplyCertIdFromProfile(ref tempRecepientId,
				ref this.recepientCertificatesTree, ref bRecepientCertificateWasSelected, ref encryptStoreAddress);

			// The selection is cleared first, so the count test below always takes the rebuild
			// branch here.
			this.selectedRecepientsCertificatesTree.Nodes.Clear();
			this.strNewRecepientCertificatesList.Clear();
			if (this.selectedRecepientsCertificatesTree.Nodes.Count == 0)
			{
				SetSelectedRecepientCertListFromProfile();
			}
			else
			{
				CheckRecepientsCertList();
			}

			this.base64CheckBox.Checked = currentProfileConfig.encryptionParams.bUseBase64;
			this.selectedUserCertIdTextBox.Text = currentProfileConfig.encryptionParams.strUserCert;
			// The save-recipients box is unchecked only for a named profile that has no saved
			// recipients.
			if ((currentProfileConfig.encryptionParams.strRecepientCertificatesList.Count == 0) &&
				(profileListComboBox.SelectedIndex != 0))
			{
				saveRecepientsToProfileCheckBox.Checked = false;
			}
			else
			{
				saveRecepientsToProfileCheckBox.Checked = true;
			}

			this.encFileMask.Text = currentProfileConfig.encryptionParams.strEncryptedContainerFileMask;
			// An extension without a dot is repaired and written back at once: "enc" becomes
			// ".enc".
			if (this.encFileMask.Text.IndexOf(".") == -1)
			{
				MessageBoxEx.Show("В профиле указано неверное расширение файлов зашифрованных контейнеров. Запись профиля будет скорректирована",
						"Ошибка параметров профиля");
				this.encFileMask.Text = "." + this.encFileMask.Text;
				currentProfileConfig.encryptionParams.strEncryptedContainerFileMask = this.encFileMask.Text;

				if (!currentProfileConfig.WriteProfile())
				{
					MessageBoxEx.Show("Не удалось скорректировать параметры профиля",
						"Ошибка параметров профиля");
				}
			}

			// The default output name is the source file name plus the extension: C:\in\report.doc
			// with .enc gives report.doc.enc. A caller-given name is left alone.
			if (strResultFileName == "")
			{
				// Установить файл результата по умолчанию
				if (strFileName != "")
				{
					encFileName.Text = strFileName.Substring(strFileName.LastIndexOf("\\") + 1) + encFileMask.Text;
				}
				else
				{
					MessageBoxEx.Show("Передано пустое имя обрабатываемого файла. Мастер будет закрыт", "Ошибка входных параметров");
				}
			}

			// Загрузить папки файла результата только, если папка файла результата не задана явно и не запрещено универсальными настройками использовать папку исходного файла
			// в этом случае должен использоваться параметр из профиля
			bool bLoadResultFolder = true;

			// The folder is loaded from the profile through ProfileFolderLoader only when three
			// things hold: the caller gave no path, the mode is not UseSrcFileFolder, and the
			// field is still empty.
			if ((strResultFileName != "") || (resultFolderMode == (int)ApplicationConfiguration.ResultFolderModes.UseSrcFileFolder) ||
				(encFileFolder.Text != ""))
			{
				bLoadResultFolder = false;
			}

			if (bLoadResultFolder)
			{
				ProfileFolderLoader profileFolderLoader = new ProfileFolderLoader(this);
				profileFolderLoader.LoadResultFilesFolder(ref currentProfileConfig, ref encFileFolder, "зашифрованных контейнеров");
			}

			// Установить страницу загрузки
			if (profileListComboBox.SelectedIndex == 0)
			{
				// A new profile starts at the user-certificate page.
				this.EncryptionMaster.SelectedIndex = 0;
				return;
			}

			// A named profile with recipients jumps to the file-name page (index 3), otherwise to
			// the recipient page (index 2). The jump runs the checks of every page in between
			// through EncryptionMaster_Selected.
			if (currentProfileConfig.encryptionParams.strRecepientCertificatesList.Count != 0)
			{
				this.EncryptionMaster.SelectedIndex = 3;
			}
			else
			{
				this.EncryptionMaster.SelectedIndex = 2;
			}
		}

		/// <summary>
		/// Asking to keep recipients in a named profile that has none counts as a profile change,
		/// so EncryptFile will offer to save it.
		/// </summary>
		private void saveRecepientsToProfileCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (saveRecepientsToProfileCheckBox.Checked &&
				(currentProfileConfig.encryptionParams.strRecepientCertificatesList.Count == 0) &&
				(profileListComboBox.SelectedIndex != 0))
			{
				bProfileWasChanged = true;
			}
		}

		private void button5_Click(object sender, EventArgs e)
		{
			EncryptionMaster.SelectedIndex++;
		}
		private void button19_Click(object sender, EventArgs e)
		{
			EncryptionMaster.SelectedIndex++;
		}


		private void button2_Click(object sender, EventArgs e)
		{
			EncryptionMaster.SelectedIndex--;
		}

		private void button20_Click(object sender, EventArgs e)
		{
			EncryptionMaster.SelectedIndex++;
		}

		private void button10_Click(object sender, EventArgs e)
		{
			EncryptionMaster.SelectedIndex--;
		}

		/// <summary>
		/// Runs after every tab change. Moving to index n checks pages 0 to n-1 in order and falls
		/// back to the first one that fails; moving to page 0 checks nothing. Each fallback
		/// reassignment re-enters this handler with a lower index.
		/// </summary>
		private void EncryptionMaster_Selected(object sender, TabControlEventArgs e)
		{
			// Проверки вызываются, если страница выбрана пользователем явно. Переход из второй, в первую - всегда разрешен.
			if ((EncryptionMaster.SelectedIndex > 0) &&
				!EncryptionMasterTreeHandler.CertSelectionPageLeft(ref bUserCertificateWasSelected,
				ref currentProfileConfig, ref bProfileWasChanged,
				ref currentProfileConfig.encryptionParams.strUserCert, selectedUserCertIdTextBox.Text,
				ref userCertificatesTree, ref userStoreAddress))
			{
				EncryptionMaster.SelectedIndex = 0;
			}

			if ((EncryptionMaster.SelectedIndex > 1) && !EncryptionContainerFormatSelectionPageLeft())
			{
				EncryptionMaster.SelectedIndex = 1;
				return;
			}

			if ((EncryptionMaster.SelectedIndex > 2) && !RecepientCertSelectionPageLeft())
			{
				EncryptionMaster.SelectedIndex = 2;
				return;
			}
		}

		/// <summary>
		/// Exit check for the recipient page. It requires at least one recipient. For a saved,
		/// unchanged profile with recipients, it asks before a different selection replaces the
		/// saved list.
		/// </summary>
		private bool RecepientCertSelectionPageLeft()
		{
			// Не выбраны сертификаты получателей
			if (strNewRecepientCertificatesList.Count == 0)
			{
				MessageBoxEx.Show("Не выбраны сертификаты получателей зашифрованного сообщения! Для продолжения выберите сертификаты из списка.",
					"Ошибка списка сертификатов получателей");
				return false;
			}

			// Изменен список сертификатов получателей, нужно менть профиль на новый
			// Если же сохраняется новый профиль, работа страницы полностью разрешена
			if ((currentProfileConfig.strProfileName != "") && (currentProfileConfig.iProfileType != -1) &&
				!bProfileWasChanged && (currentProfileConfig.encryptionParams.strRecepientCertificatesList.Count != 0))
			{
				// Only IDs missing from the profile trigger the question. A profile with A and B
				// and a selection of just A passes without a question, while a selection of A and
				// C asks once, at C.
				foreach (string strNewRecepientId in strNewRecepientCertificatesList)
				{
					// Найти текущий сертификат
					bool bRecepientCertFound = false;
					foreach (string strProfileRecepientId in currentProfileConfig.encryptionParams.strRecepientCertificatesList)
					{
						if (strProfileRecepientId == strNewRecepientId)
						{
							bRecepientCertFound = true;
							break;
						}
					}
					// Запомнить нового получателя
					if (!bRecepientCertFound)
					{
						DialogResult res = MessageBoxEx.Show
							("Созданный список сертификатов получателей зашифрованного контейнера не совпадает со списком, " +
							"сохраненным в данном профиле.\r\nВы действительно хотите изменить параметры профиля?",
							"Изменение идентификатора сертификата пользователя", MessageBoxButtons.YesNoCancel, MessageBoxIcon.None);
						
						if (res == DialogResult.Yes)
						{
							// Yes - запомнить изменения, продолжить работу текущей страницы
							currentProfileConfig.encryptionParams.strRecepientCertificatesList = strNewRecepientCertificatesList;
							bProfileWasChanged = true;
							return true;
						}
						else
						{
							// NO - восстановить текущие значения, продолжить работу текущей страницы
							string tempRecepientId = "";
							// No and Cancel both rebuild the selection from the profile. No then
							// lets the page change go ahead; Cancel keeps the user on the page.
							EncryptionMasterTreeHandler.ApplyCertIdFromProfile(ref tempRecepientId,
								ref this.recepientCertificatesTree, ref bRecepientCertificateWasSelected, ref encryptStoreAddress);
							this.selectedRecepientsCertificatesTree.Nodes.Clear();
							this.strNewRecepientCertificatesList.Clear();
							SetSelectedRecepientCertListFromProfile();

							if (res == DialogResult.Cancel)
							{
								return false;
							}

							break;
						}
					}
				}
			}
			else
			{
				// A new or already changed profile takes the selection, again as the same List
				// object.
				currentProfileConfig.encryptionParams.strRecepientCertificatesList = strNewRecepientCertificatesList;
				return true;
			}

			return true;
		}

		/// <summary>
		/// For a named profile, fills the selection tree and list by cloning recipient-tree nodes
		/// whose text matches a profile ID. Returns false when some ID is missing from every store.
		/// </summary>
		private bool SetSelectedRecepientCertListFromProfile()
		{
			if (profileListComboBox.SelectedIndex != 0)
			{
				foreach (string strCertId in currentProfileConfig.encryptionParams.strRecepientCertificatesList)
				{
					bool bSelectedCertNotFound = true;
					foreach (TreeNode certStoreNode in recepientCertificatesTree.Nodes)
					{
						foreach (TreeNode certNode in certStoreNode.Nodes)
						{
							if ((certNode.Text != "") && (certNode.Text == strCertId))
							{						
								// Clones are added because a TreeNode can belong to only one
								// TreeView.
								TreeNode clonedNode = (TreeNode)certNode.Clone();
								this.selectedRecepientsCertificatesTree.Nodes.Add(clonedNode);
								this.strNewRecepientCertificatesList.Add(clonedNode.Text);
								bSelectedCertNotFound = false;
								break;
							}
						}
					}

					// A missing ID clears the profile's list and marks the profile changed;
					// certificates matched before it stay selected.
					if (bSelectedCertNotFound)
					{
						MessageBoxEx.Show
						(
							"Указанный в профиле список сертификатов получателей зашифрованного контейнера не соответствует содержимому выбранного хранилища.\r\n" +
							"Параметр будет сброшен.",
						"Ошибка параметров профиля"
						);
						this.currentProfileConfig.encryptionParams.strRecepientCertificatesList = new List<string>(0);
						this.bProfileWasChanged = true;
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Selecting a certificate (level 1) shows its ID and flags the choice. A store node is
		/// deselected. A deeper node moves the selection to its parent, which raises this handler
		/// again.
		/// </summary>
		private void userCertificatesTree_AfterSelect(object sender, TreeViewEventArgs e)
		{
			if ((userCertificatesTree.SelectedNode != null) && (userCertificatesTree.SelectedNode.Text != ""))
			{
				if (userCertificatesTree.SelectedNode.Level == 1)
				{
					selectedUserCertIdTextBox.Text = userCertificatesTree.SelectedNode.Text;
					bUserCertificateWasSelected = true;
				}
				else if (userCertificatesTree.SelectedNode.Level == 0)
				{
					userCertificatesTree.SelectedNode = null;
				}
				else
				{
					userCertificatesTree.SelectedNode = userCertificatesTree.SelectedNode.Parent;
				}
			}
		}

		/// <summary>
		/// The user tree is filled only when the page is entered while the tree is still empty.
		/// </summary>
		private void EncryptionMasterPage1_Enter(object sender, EventArgs e)
		{
			if (userCertificatesTree.Nodes.Count == 0)
			{
				EncryptionMasterTreeHandler.ApplyCertIdFromProfile(ref this.currentProfileConfig.encryptionParams.strUserCert,
				ref this.userCertificatesTree, ref bUserCertificateWasSelected, ref this.userStoreAddress);
			}

			userCertificatesTree.Focus();
		}

		/// <summary>
		/// Removes selected recipients that no longer appear in any store of the recipient tree,
		/// reporting their IDs first. Deletion waits until the loop ends because the node
		/// collection cannot change inside foreach.
		/// </summary>
		private void CheckRecepientsCertList()
		{
			List<TreeNode> recepientsCertificatesToDelete = new List<TreeNode>(0);
			string deleteNodesInfo = "";
			foreach (TreeNode selectedCertNode in this.selectedRecepientsCertificatesTree.Nodes)
			{
				bool bRecepientCertificateWasFound = false;

				foreach (TreeNode certStoreNode in recepientCertificatesTree.Nodes)
				{
					foreach (TreeNode certNode in certStoreNode.Nodes)
					{
						if (selectedCertNode.Text == certNode.Text)
						{
							bRecepientCertificateWasFound = true;
							break;
						}
					}
				}

				if (!bRecepientCertificateWasFound)
				{
					recepientsCertificatesToDelete.Add(selectedCertNode);
					deleteNodesInfo += selectedCertNode.Text + "\r\n";
				}
			}

			if ((deleteNodesInfo != "") && (recepientsCertificatesToDelete.Count > 0))
			{
				MessageBoxEx.Show(
						"Сертификаты получателей с данными идентификаторами:\r\n" + deleteNodesInfo +
							"отсутствуют в выбранном хранилище сертификатов. Они будут удалены из списка получателей зашифрованного контейнера.",
						"Выбор сертификатов получателей зашифрованного контейнера", MessageBoxButtons.OK, MessageBoxIcon.Warning);

				foreach (TreeNode deleteNode in recepientsCertificatesToDelete)
				{
					this.selectedRecepientsCertificatesTree.Nodes.Remove(deleteNode);
					// List.Remove drops the first matching ID.
					this.strNewRecepientCertificatesList.Remove(deleteNode.Text);
				}
			}
		}

		private void EncryptionMasterPage3_Enter(object sender, EventArgs e)
		{
			// Заполнить список сертификатов получателей
			if (recepientCertificatesTree.Nodes.Count == 0)
			{
				string tempRecepientId = "";
				recepientCertificatesTree.Nodes.Clear();
				EncryptionMasterTreeHandler.ApplyCertIdFromProfile(ref tempRecepientId,
					ref recepientCertificatesTree, ref bRecepientCertificateWasSelected, ref encryptStoreAddress);
			}

			// Установить список сертификатов получателей
			if (this.selectedRecepientsCertificatesTree.Nodes.Count == 0)
			{
				// An empty selection is rebuilt from the profile; a non-empty one is checked
				// against the current stores.
				SetSelectedRecepientCertListFromProfile();
			}
			else
			{
				CheckRecepientsCertList();
			}

			recepientCertificatesTree.Focus();
		}

		/// <summary>
		/// Adds the chosen certificate to the selection. A certificate node is added directly; a
		/// store node adds all its certificates after confirmation; a deeper node is added via its
		/// parent.
		/// </summary>
		private void AddCertificateToSelected_Click(object sender, EventArgs e)
		{
			if ((recepientCertificatesTree.SelectedNode != null) && (recepientCertificatesTree.SelectedNode.Text != ""))
			{
				if (recepientCertificatesTree.SelectedNode.Level == 1)
				{
					TreeNode clickedNode = recepientCertificatesTree.SelectedNode;
					addNodeToRecepientsList(ref clickedNode);
				}
				else if (recepientCertificatesTree.SelectedNode.Level == 0)
				{
					// Предложить добавить все хранилище 
					if (MessageBoxEx.Show("Выбрано хранилище сертификатов получателей. Добавить все сертификаты хранилища в список получателей?",
						"Выбор сертификатов получателей зашифрованного сообщения", MessageBoxButtons.YesNo, MessageBoxIcon.None) == DialogResult.Yes)
					{
						foreach (TreeNode certNode in recepientCertificatesTree.SelectedNode.Nodes)
						{
							// Each certificate is cloned here and cloned again in
							// addNodeToRecepientsList; every duplicate produces its own message.
							TreeNode clickedNode = (TreeNode)certNode.Clone();
							addNodeToRecepientsList(ref clickedNode);
						}
					}
				}
				else
				{
					TreeNode clickedNode = recepientCertificatesTree.SelectedNode.Parent;
					addNodeToRecepientsList(ref clickedNode);
				}
			}
		}

		/// <summary>
		/// Adds a clone unless a selected node already has the same text (the certificate ID),
		/// keeping the tree and the list in step.
		/// </summary>
		private void addNodeToRecepientsList(ref TreeNode clickedNode)
		{
			bool bCertExists = false;

			foreach (TreeNode selectedNode in selectedRecepientsCertificatesTree.Nodes)
			{
				if (clickedNode.Text == selectedNode.Text)
				{
					bCertExists = true;
				}
			}

			if (bCertExists)
			{
				MessageBoxEx.Show("Данный сертификат уже находится в списке выбранных сертификатов получателей зашифрованного контейнера",
					"Ошибка добавления сертификата в список получателей");
			}
			else
			{
				TreeNode newNode = (TreeNode)clickedNode.Clone();
				this.selectedRecepientsCertificatesTree.Nodes.Add(newNode);
				this.strNewRecepientCertificatesList.Add(newNode.Text);
			}
		}

		/// <summary>
		/// Removes a selected certificate, mapping child nodes to their parent. The node is removed
		/// even when its ID was not in the list; that case is only reported.
		/// </summary>
		private void RemoveCertificateFromSelected_Click(object sender, EventArgs e)
		{
			if ((selectedRecepientsCertificatesTree.SelectedNode != null) && (selectedRecepientsCertificatesTree.SelectedNode.Text != ""))
			{
				TreeNode clickedNode;

				if (selectedRecepientsCertificatesTree.SelectedNode.Level != 0)
				{
					clickedNode = selectedRecepientsCertificatesTree.SelectedNode.Parent;
				}
				else
				{
					clickedNode = selectedRecepientsCertificatesTree.SelectedNode;
				}

				if (!strNewRecepientCertificatesList.Remove(clickedNode.Text))
				{
					MessageBoxEx.Show("Не удалось удалить сертификат из списка получателей!",
						"Ошибка удаления сертификата из списка получателей");
				}

				this.selectedRecepientsCertificatesTree.Nodes.Remove(clickedNode);
			}
		}

		/// <summary>
		/// Exit check for the format page. For a saved, unchanged profile, a changed Base64 choice
		/// is confirmed: Yes adopts it, No restores the checkbox and continues, Cancel restores it
		/// and stays. Other profiles take the checkbox value without asking.
		/// </summary>
		private bool EncryptionContainerFormatSelectionPageLeft()
		{
			// Проверять только изменение параметра формата сохранения
			if ((currentProfileConfig.strProfileName != "") && (currentProfileConfig.iProfileType != -1) && !bProfileWasChanged)
			{

				if (base64CheckBox.Checked != currentProfileConfig.encryptionParams.bUseBase64 && !bProfileWasChanged)
				{
					DialogResult result = MessageBoxEx.Show("Вы уверены, что хотите изменить настройки данного профиля?",
							"Изменение формата сохранения зашифрованного контейнера", MessageBoxButtons.YesNoCancel, MessageBoxIcon.None);

					if (result == DialogResult.Yes)
					{
						currentProfileConfig.encryptionParams.bUseBase64 = base64CheckBox.Checked;
						bProfileWasChanged = true;
					}
					else
					{
						base64CheckBox.Checked = currentProfileConfig.encryptionParams.bUseBase64;
						if (result == DialogResult.Cancel)
						{
							return false;
						}
					}
				}
			}
			else
			{
				currentProfileConfig.encryptionParams.bUseBase64 = base64CheckBox.Checked;
			}

			return true;
		}
		#endregion

		/// <summary>
		/// Any click, including a right click, selects the node, so context-menu actions apply to
		/// the node under the pointer.
		/// </summary>
		private void recepientCertificatesTree_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			recepientCertificatesTree.SelectedNode = e.Node;
		}

		private void selectedRecepientsCertificatesTree_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			selectedRecepientsCertificatesTree.SelectedNode = e.Node;
		}

		private void userCertificatesTree_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			userCertificatesTree.SelectedNode = e.Node;
		}

		/// <summary>
		/// Prefixes a dot when it is missing: "enc" becomes ".enc". Clearing and appending raise
		/// this handler again with "", "." and ".enc", each of which already passes the check;
		/// AppendText leaves the caret at the end.
		/// </summary>
		private void encFileMask_TextChanged(object sender, EventArgs e)
		{
			if ((encFileMask.Text != "") && (encFileMask.Text.IndexOf(".") == -1))
			{
				string strMask = encFileMask.Text;
				encFileMask.Text = "";
				encFileMask.AppendText(".");
				encFileMask.AppendText(strMask);
			}
			// Every edit of the extension overwrites any file name the user typed, unless the
			// caller gave the result name.
			if (strResultFileName == "")
			{
				encFileName.Text = strFileName.Substring(strFileName.LastIndexOf("\\")+1) + encFileMask.Text;
			}
		}

		/// <summary>
		/// Opens a folder browser at the current folder, or at the source file's folder when the
		/// box is empty. When the folder box is read-only it does nothing.
		/// </summary>
		private void browseResultFolderButton_Click(object sender, EventArgs e)
		{
			try
			{
				if (this.encFileFolder.ReadOnly)
				{
					return;
				}

				string label = "Выберите папку для сохранения полученных зашифрованных контейнеров:";
				string selectedFolder = "";
				string startFolder = "";
				// Выбрать папку результата
				if (encFileFolder.Text != "")
				{
					startFolder = encFileFolder.Text;
				}
				else
				{
					startFolder = strFileName.Substring(0, strFileName.LastIndexOf("\\") + 1);
				}

				ProfileFolderLoader profileFolderLoader = new ProfileFolderLoader(this);
				profileFolderLoader.SelectFileFolder(label, startFolder, out selectedFolder);
				encFileFolder.Text = selectedFolder;
			}
			catch (System.IO.IOException exc)
			{
				MessageBoxEx.Show("Произошла ошибка при выборе папки для сохранения полученного зашифрованного контейнера. Сообщение об ошибке:\r\n" +
					exc.Message + "\r\nПожалуйста, выберите другую папку", "Ошибка выбора папки для сохранения полученного зашифрованного контейнера",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}		
		}

		/// <summary>
		/// Clicking the editable folder box opens the folder browser too.
		/// </summary>
		private void encFileFolder_Click(object sender, EventArgs e)
		{
			if (encFileFolder.ReadOnly)
			{
				return;
			}

			browseResultFolderButton_Click(sender, e);
		}

		/// <summary>
		/// The &gt;&gt; button reuses the context-menu add action.
		/// </summary>
		private void button8_Click(object sender, EventArgs e)
		{
			AddCertificateToSelected_Click(sender, e);
		}

		/// <summary>
		/// The &lt;&lt; button reuses the context-menu remove action.
		/// </summary>
		private void button4_Click(object sender, EventArgs e)
		{
			RemoveCertificateFromSelected_Click(sender, e);
		}

		/// <summary>
		/// Shared by all four settings buttons. After the settings dialog, the store lists are
		/// taken over and InitializeMaster runs again with the current profile name (empty for
		/// index 0) and the new folder mode, which reinitialises both COM components. The explicit
		/// handler call then reloads the profile, because an unchanged combo index raises no event.
		/// </summary>
		private void SettingsButton_Click(object sender, EventArgs e)
		{
			ContextMenuHandlerConfiguration globalConfigForm = new ContextMenuHandlerConfiguration();
			globalConfigForm.ShowDialog(this);

			userStoreAddress = globalConfigForm.CurrentConfiguration.UserStoreAddressList;
			encryptStoreAddress = globalConfigForm.CurrentConfiguration.EncryptStoreAddressList;

			InitializeMaster(((profileListComboBox.SelectedIndex != 0) ? profileListComboBox.Items[profileListComboBox.SelectedIndex].ToString() : ""), bSilentMode,
				(int)globalConfigForm.CurrentConfiguration.ResultFolderMode);
			profileListComboBox_SelectedIndexChanged(null, null);
		}

		/// <summary>
		/// Rebuilds the user tree and expands every store node.
		/// </summary>
		private void refreshUserButton_Click(object sender, EventArgs e)
		{
			this.Cursor = Cursors.WaitCursor;
			EncryptionMasterTreeHandler.RefreshCertStoresAndCertsTree(ref this.userCertificatesTree, false);
			foreach (TreeNode storeNode in this.userCertificatesTree.Nodes)
			{
				storeNode.Expand();
			}
			this.Cursor = Cursors.Default;
		}

		private void refreshRecepientsButton_Click(object sender, EventArgs e)
		{
			this.Cursor = Cursors.WaitCursor;
			EncryptionMasterTreeHandler.RefreshCertStoresAndCertsTree(ref this.recepientCertificatesTree, false);
			foreach (TreeNode storeNode in this.recepientCertificatesTree.Nodes)
			{
				storeNode.Expand();
			}

			// After the refresh, the selection is rebuilt or rechecked just as on entering the
			// page.
			if (this.selectedRecepientsCertificatesTree.Nodes.Count == 0)
			{
				SetSelectedRecepientCertListFromProfile();
			}
			else
			{
				CheckRecepientsCertList();
			}

			this.Cursor = Cursors.Default;
		}

		/// <summary>
		/// Picks an output file. The folder is taken only when the folder box is editable; the name
		/// is taken whenever one comes back.
		/// </summary>
		private void browseResultFile_Click(object sender, EventArgs e)
		{
			string label = "Выберите файл для сохранения полученной цифровой подписи:";
			string newFileDir = "";
			string startFolder = "";
			string newFileName = "";
			
			// Выбрать папку результта
			if (encFileFolder.Text != "")
			{
				startFolder = encFileFolder.Text;
			}
			else
			{
				startFolder = strFileName.Substring(0, strFileName.LastIndexOf("\\") + 1);
			}

			ProfileFolderLoader profileFolderLoader = new ProfileFolderLoader(this);
			profileFolderLoader.SelectFileName(label, startFolder, out newFileDir, out newFileName);

			if (!string.IsNullOrEmpty(newFileDir) && !encFileFolder.ReadOnly)
			{
				encFileFolder.Text = newFileDir;
			}

			if (!string.IsNullOrEmpty(newFileName))
			{
				encFileName.Text = newFileName;
			}
		}

		/// <summary>
		/// Lowers the TopMost raised by the first InitializeMaster once the form has focus, so the
		/// form is forced to the front only at start.
		/// </summary>
		private void EncryptionForm_GotFocus(object sender, EventArgs e)
		{
			TopMost = false;
		}
	}
}
