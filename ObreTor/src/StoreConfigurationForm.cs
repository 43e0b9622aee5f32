/*
 * Runs a three-tab dialog for choosing certificate stores for user certificates, signature
 * verification and encryption recipients; each tab holds a tree of stores and certificates backed
 * by one address list in localConfiguration. InitializeForm must be called after construction,
 * because it initialises the PKI component, creates the tree handler and fills all three trees. If
 * any list yields no selected store, the tabs act as a wizard with Next, Back and Done buttons.
 * Leaving a tab forward runs the handler's page check, and the last button's handler copies trees
 * back into the lists and may save the configuration to file.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using EOSPKILib;

namespace ObreTor
{
    /// <summary>
    /// Форма для настройки системы
    /// </summary>
    public partial class StoreConfigurationForm : Form
    {
        /// <summary>
        /// One flag per tab, set when that tab's tree no longer matches its address list in
        /// localConfiguration; the save handler only reloads lists and writes the file when at
        /// least one is true.
        /// </summary>
        public bool bUserStoreConfigurationWasChanged = false;
        public bool bVerifyStoreConfigurationWasChanged = false;
        public bool bEncryptStoreConfigurationWasChanged = false;

        /// <summary>
        /// Set only by the constructor that takes an existing configuration; while true, the save
        /// handler writes to file only when bForceSave is also set.
        /// </summary>
        public bool bOuterConfigClassIsUsed = false;

        /// <summary>
        /// Set by the tree handler through ref arguments during filling, adding and page checks;
        /// all three must be true before the dialog can be saved and closed.
        /// </summary>
        public bool bUserStoreAddressWasSelected = false;
        public bool bVerifyStoreAddressWasSelected = false;
        public bool bEncryptRecepientStoreAddressWasSelected = false;

        /// <summary>
        /// Index of the tab shown before the current Selected event, used to know which page is
        /// being left and whether navigation moves forward or back.
        /// </summary>
        private int iLastSelectedTabIndex = 0;

        /// <summary>
        /// Created in InitializeForm, so every handler that uses it depends on that call having
        /// succeeded.
        /// </summary>
        private PKITreeHandler treeHandler;

        private PKIClass EosPKI = new PKIClass();

        public ApplicationConfiguration localConfiguration;

        /// <summary>
        /// bMasterMode is set once in InitializeForm when any store is unselected, and switches the
        /// buttons to wizard navigation; bIsRemote is passed to every tree fill and refresh.
        /// </summary>
        private bool bMasterMode, bIsRemote;
        private bool bForceSave;

        /// <summary>
        /// Not assigned in the shown code; InitializeForm reports demo mode through its ref
        /// parameter of the same name instead.
        /// </summary>
        public bool bIsDemoMode = false;

        /// <summary>
        /// Works on a fresh ApplicationConfiguration owned by this form, so a successful save
        /// always writes it to file.
        /// </summary>
        public StoreConfigurationForm()
        {
            InitializeComponent();

            localConfiguration = new ApplicationConfiguration();
        }

        /// <summary>
        /// Edits the caller's configuration object directly, so list changes made here are visible
        /// to the caller even when nothing is saved.
        /// </summary>
        public StoreConfigurationForm(ApplicationConfiguration currentConfiguration, bool bForceSave)
        {
            InitializeComponent();

            localConfiguration = currentConfiguration;
            bOuterConfigClassIsUsed = true;
            this.bForceSave = bForceSave;
        }

        /// <summary>
        /// Инициализирует форму 
        /// </summary>
        /// <returns>Возвращает true в случае успешной инициализации</returns>
        public bool InitializeForm(ref bool bIsDemoMode)
        {

            // Read before any tree is filled, because every fill and refresh call takes this
            // value.
            bIsRemote = localConfiguration.EnableRemoteMode;
            
            
            try
            {
                // The init string comes from the configuration; on any exception the form closes
                // and returns false, and treeHandler stays null.
                EosPKI.Init(localConfiguration.PKIInitString);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Не удалось инициализировать EosPKI! Сообщение об ошибке: " + ex.Message, 
                    "Ошибка инициализации компонент");
                Close();
                return false;
            }
            

            // The handler decides demo mode while it is built, and the three fills below are
            // skipped when it is on.
            treeHandler = new PKITreeHandler(EosPKI);

            if (!treeHandler.bIsDemoMode)
            {
                // Each fill sets its selected flag by ref, and that flag decides wizard mode just
                // below.
                treeHandler.FillCertStoresAndCertsTree(ref userStoresAndCerts, bIsRemote,
                                                       ref localConfiguration.UserStoreAddressList,
                                                       ref bUserStoreAddressWasSelected);
            }

            if (!treeHandler.bIsDemoMode)
            {
                treeHandler.FillCertStoresAndCertsTree(ref verifyStoresAndCerts, bIsRemote,
                                                       ref localConfiguration.VerifyStoreAddressList,
                                                       ref bVerifyStoreAddressWasSelected);
            }

            if (!treeHandler.bIsDemoMode)
            {
                treeHandler.FillCertStoresAndCertsTree(ref encryptStoresAndCerts, bIsRemote,
                                                       ref localConfiguration.EncryptStoreAddressList,
                                                       ref bEncryptRecepientStoreAddressWasSelected);
            }

            // A single unselected list is enough to turn on wizard mode: the Save buttons become
            // Next or Done, the Cancel buttons on the second and third tabs become Back, and the
            // tabs are drawn as flat buttons.
            if (!bEncryptRecepientStoreAddressWasSelected || !bVerifyStoreAddressWasSelected ||
                !bUserStoreAddressWasSelected)
            {
                nextButton1.Text = nextButton2.Text = "Далее";
                nextButton3.Text = "Готово";
                cancelButton2.Text = cancelButton3.Text = "Назад";

                storeConfigurationTabControl.Appearance = TabAppearance.FlatButtons;
                bMasterMode = true;
            }

            // A non-empty list is treated as selected even if the fill above left the flag false;
            // wizard mode has already been decided at this point, so it is not undone.
            if (localConfiguration.UserStoreAddressList.Count != 0)
            {
                bUserStoreAddressWasSelected = true;
            }
            else
            {
                // For an empty list a default store node is added to the tree, and the reset
                // button is relabelled to say it restores the default value.
                var currentStore = new TreeNode("sscu:My");
                treeHandler.AddStoreNodeToTree(ref userStoresAndCerts, ref currentStore, ref bUserStoreAddressWasSelected);
                reset1.Text = "Вернуть значение по-умолчанию";
            }

            if (localConfiguration.VerifyStoreAddressList.Count != 0)
            {
                bVerifyStoreAddressWasSelected = true;
            }
            else
            {
                var currentStore = new TreeNode("sscu:My");
                treeHandler.AddStoreNodeToTree(ref verifyStoresAndCerts, ref currentStore, ref bVerifyStoreAddressWasSelected);
                reset2.Text = "Вернуть значение по-умолчанию";
            }

            if (localConfiguration.EncryptStoreAddressList.Count != 0)
            {
                bEncryptRecepientStoreAddressWasSelected = true;
            }
            else
            {
                var currentStore = new TreeNode("sscu:My");
                treeHandler.AddStoreNodeToTree(ref encryptStoresAndCerts, ref currentStore,
                                               ref bEncryptRecepientStoreAddressWasSelected);
                reset3.Text = "Вернуть значение по-умолчанию";
            }

            // Runs after the default-node branches, so in demo mode every tree is refilled from a
            // one-element list and the method returns false even though the form stays open.
            if (treeHandler.bIsDemoMode)
            {
                bIsDemoMode = treeHandler.bIsDemoMode;
                var dlist = new List<string>(0) {"sscu:My"};
                treeHandler.FillCertStoresAndCertsTree(ref userStoresAndCerts, bIsRemote, ref dlist);
                treeHandler.FillCertStoresAndCertsTree(ref verifyStoresAndCerts, bIsRemote, ref dlist);
                treeHandler.FillCertStoresAndCertsTree(ref encryptStoresAndCerts, bIsRemote, ref dlist);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Вызывается при выборе новой закладки с адресами для хранилищ сертификатов
        /// </summary>
        private void storeConfigurationTabControl_Selected(object sender, TabControlEventArgs e)
        {
            bool bStoreWasSelected = false;
            // Also stops re-entry: setting SelectedIndex back to iLastSelectedTabIndex below
            // raises this event again with equal indices, and it returns here.
            if (iLastSelectedTabIndex == storeConfigurationTabControl.SelectedIndex)
            {
                return;
            }

            // Outside wizard mode every page counts as selected, so the final check in
            // nextButton3_Click depends only on the page checks.
            if (!bMasterMode)
            {
                bUserStoreAddressWasSelected = bVerifyStoreAddressWasSelected = bEncryptRecepientStoreAddressWasSelected = true;
            }

            if (bMasterMode && storeConfigurationTabControl.SelectedIndex <= iLastSelectedTabIndex)
            {
                // Going back skips the page check, but the page gone back to is checked again
                // when it is left forward.
                iLastSelectedTabIndex = storeConfigurationTabControl.SelectedIndex;
                return;
            }

            //в переменные подставляются либо старые, либо новые значения в зависимости от того
            //какая закладка выбрана в данный момент 
            List<string> listToFillFrom;
            TreeView treeToFillFrom;
            bool wasListChanged;
            // Picks the list, tree and change flag of the page being left, not of the page just
            // chosen. Example: in wizard mode, going from tab 0 to tab 1 checks the user page.
            switch (iLastSelectedTabIndex)
            {
                case 0:
                    listToFillFrom = localConfiguration.UserStoreAddressList;
                    treeToFillFrom = userStoresAndCerts;
                    wasListChanged = bUserStoreConfigurationWasChanged;
                    break;

                case 1:
                    listToFillFrom = localConfiguration.VerifyStoreAddressList;
                    treeToFillFrom = verifyStoresAndCerts;
                    wasListChanged = bVerifyStoreConfigurationWasChanged;
                    break;

                case 2:
                    listToFillFrom = localConfiguration.EncryptStoreAddressList;
                    treeToFillFrom = encryptStoresAndCerts;
                    wasListChanged = bEncryptStoreConfigurationWasChanged;
                    break;

                default:
                    return;
            }

            //заполняем дерево хранилищ и сертификатов
            if (!treeHandler.StoreSelectionPageLeft(ref listToFillFrom, ref treeToFillFrom,
                                                    bIsRemote, ref bStoreWasSelected,
                                                    ref wasListChanged))
            {
                //если ничего не было выбрано, то возвращаемся на прежнюю закладку
                storeConfigurationTabControl.SelectedIndex = iLastSelectedTabIndex;
                // The page check failed, so the previous tab is shown again and
                // iLastSelectedTabIndex is left unchanged.
                return;
            }

            // Runs only after the page check has passed; if it fails, the same return to the
            // previous tab is made.
            if (!treeHandler.SetCurrentStore(ref listToFillFrom))
            {
                //если ничего не было выбрано, то возвращаемся на прежнюю закладку
                storeConfigurationTabControl.SelectedIndex = iLastSelectedTabIndex;
                return;
            }

            // The handler received local copies by ref, so the results are written back to the
            // matching configuration list and fields; the list reference itself may have been
            // replaced.
            switch (iLastSelectedTabIndex)
            {
                case 0:
                    localConfiguration.UserStoreAddressList = listToFillFrom;
                    bUserStoreAddressWasSelected = bStoreWasSelected;
                    bUserStoreConfigurationWasChanged = wasListChanged;
                    break;

                case 1:
                    localConfiguration.VerifyStoreAddressList = listToFillFrom;
                    bVerifyStoreAddressWasSelected = bStoreWasSelected;
                    bVerifyStoreConfigurationWasChanged = wasListChanged;
                    break;

                case 2:
                    localConfiguration.EncryptStoreAddressList = listToFillFrom;
                    bEncryptRecepientStoreAddressWasSelected = bStoreWasSelected;
                    bEncryptStoreConfigurationWasChanged = wasListChanged;
                    break;
            }


            // Updated only after a page passes its check, so a failed page is checked again the
            // next time the user tries to leave it.
            iLastSelectedTabIndex = storeConfigurationTabControl.SelectedIndex;
        }

        // событие нажатия кнопки "В начало" для пользовательских хранилищ сертификатов
        private void reset1_Click(object sender, EventArgs e)
        {
            // Rebuilds the tree from the list still held in localConfiguration, so tree edits made
            // since the last load are dropped.
            treeHandler.FillCertStoresAndCertsTree(ref userStoresAndCerts, bIsRemote, 
                                                   ref localConfiguration.UserStoreAddressList);
            bUserStoreConfigurationWasChanged = false;
        }

        // событие нажатия кнопки "Дальше" для пользовательских хранилищ сертификатов
        private void nextButton1_Click(object sender, EventArgs e)
        {
            // In wizard mode the index change raises the Selected event, which checks this page
            // and may send the user back. Otherwise the button saves through the same path as the
            // third tab's button.
            if (bMasterMode)
            {
                storeConfigurationTabControl.SelectedIndex += 1;
            }
            else
            {
                nextButton3_Click(sender, e);
            }
        }

        // событие нажатия кнопки "Назад" для верификаторов
        private void cancelButton2_Click(object sender, EventArgs e)
        {
            // In wizard mode, moving back skips the page check; otherwise the button only closes
            // the form.
            if (bMasterMode)
            {
                storeConfigurationTabControl.SelectedIndex -= 1;
            }
            else
            {
                cancelClick(sender, e);
            }
            
        }

        // событие нажатия кнопки "В начало" для верификаторов
        private void reset2_Click(object sender, EventArgs e)
        {
            treeHandler.FillCertStoresAndCertsTree(ref verifyStoresAndCerts, bIsRemote,
                                                   ref localConfiguration.VerifyStoreAddressList);
            bVerifyStoreConfigurationWasChanged = false;
        }

        // событие нажатия кнопки "Дальше" для верификаторов
        private void nextButton2_Click(object sender, EventArgs e)
        {
            if (bMasterMode)
            {
                storeConfigurationTabControl.SelectedIndex += 1;
            }
            else
            {
                nextButton3_Click(sender, e);
            }
        }

        // событие нажатия кнопки "Назад" для шифровальщиков
        private void cancelButton3_Click(object sender, EventArgs e)
        {
            if (bMasterMode)
            {
                storeConfigurationTabControl.SelectedIndex -= 1;
            }
            else
            {
                cancelClick(sender, e);
            }
            
        }

        private void nextButton3_Click(object sender, EventArgs e)
        {
            // The encryption page is checked here directly, whichever tab's button was pressed,
            // because no tab change follows that would run the Selected handler.
            if (!treeHandler.StoreSelectionPageLeft(ref localConfiguration.EncryptStoreAddressList,
                                                   ref encryptStoresAndCerts, bIsRemote,
                                                    ref bEncryptRecepientStoreAddressWasSelected,
                                                    ref bEncryptStoreConfigurationWasChanged))
            {
                return;
            }

            if (!treeHandler.SetCurrentStore(ref localConfiguration.EncryptStoreAddressList))
            {
                return;
            }

            // If any of the three stores is unselected, the form shows an error and stays open so
            // the user can choose.
            if (bUserStoreAddressWasSelected && bVerifyStoreAddressWasSelected && bEncryptRecepientStoreAddressWasSelected)
            {
                //записываем все хранилища в файл настроек
                if (bUserStoreConfigurationWasChanged || bVerifyStoreConfigurationWasChanged
                    || bEncryptStoreConfigurationWasChanged)
                {
                    // All three lists are rebuilt from their trees, so edits on every tab are
                    // kept, not only those on the current one.
                    treeHandler.LoadListFromTree(ref userStoresAndCerts,
                                                 ref localConfiguration.UserStoreAddressList);
                    treeHandler.LoadListFromTree(ref verifyStoresAndCerts,
                                                 ref localConfiguration.VerifyStoreAddressList);
                    treeHandler.LoadListFromTree(ref encryptStoresAndCerts,
                                                 ref localConfiguration.EncryptStoreAddressList);
                    // The form writes the file when it owns the configuration, or when the caller
                    // asked for a forced save.
                    if (!bOuterConfigClassIsUsed || bForceSave)
                    {
                        if (!localConfiguration.SaveCurrentConfiguration())
                        {
                            MessageBoxEx.Show("Не удалось сохранить изменения в настройках!",
                                            "Ошибка сохранения файла настроек");
                        }
                    }
                }
                // Reached even when saving failed, after the error message has been shown.
                Close();
            }
            else
            {
                MessageBoxEx.Show("Не выбрано одно из хранилищ сертификатов! Для продолжения выберите хранилища сертификатов " +
                                  "для всех операций из соответствующих списков.", "Ошибка в адресе хранилища");
            }
        }

        // событие нажатия кнопки "В начало" для шифровальщиков
        private void reset3_Click(object sender, EventArgs e)
        {
            treeHandler.FillCertStoresAndCertsTree(ref encryptStoresAndCerts, bIsRemote,
                                                   ref localConfiguration.EncryptStoreAddressList);
            bEncryptStoreConfigurationWasChanged = false;
        }

        // удаление хранилища у пользователя
        private void removeUserStoreButton_Click(object sender, EventArgs e)
        {
            treeHandler.RemoveSelectedStoreNodeFromTree(ref userStoresAndCerts);
            // The flag is worked out again by comparing the tree with the saved list, so removing
            // a store and adding it back can leave the flag false.
            bUserStoreConfigurationWasChanged = treeHandler.HasStoreListChanged(ref userStoresAndCerts,
                                                                  ref localConfiguration.UserStoreAddressList);
        }

        // добавление хранилища у пользователя
        private void addUserStoreButton_Click(object sender, EventArgs e)
        {
            //заполняем дерево хранилищ и сертификатов
            treeHandler.AddStoreToCollection(ref bUserStoreAddressWasSelected, ref userStoresAndCerts,
                                             localConfiguration.PKIInitString, this);
            // The handler may set the selected flag through ref while adding; the change flag is
            // then compared again against the saved list.
            bUserStoreConfigurationWasChanged = treeHandler.HasStoreListChanged(ref userStoresAndCerts,
                                                                  ref localConfiguration.UserStoreAddressList);
        }

        // добавление хранилища для шифруемых документов
        private void addEncrStoreButton_Click(object sender, EventArgs e)
        {
            treeHandler.AddStoreToCollection(ref bEncryptRecepientStoreAddressWasSelected, ref encryptStoresAndCerts,
                                             localConfiguration.PKIInitString, this);
            bEncryptStoreConfigurationWasChanged = treeHandler.HasStoreListChanged(ref encryptStoresAndCerts,
                                                                     ref localConfiguration.EncryptStoreAddressList);
        }

        // удаление хранилища для шифруемых документов
        private void removeEncrStoreButton_Click(object sender, EventArgs e)
        {
            treeHandler.RemoveSelectedStoreNodeFromTree(ref encryptStoresAndCerts);
            bEncryptStoreConfigurationWasChanged = treeHandler.HasStoreListChanged(ref encryptStoresAndCerts,
                                                                     ref localConfiguration.EncryptStoreAddressList);
        }

        // добавление хранилища для верификации
        private void addVerifyStoreButton_Click(object sender, EventArgs e)
        {
            //заполняем дерево хранилищ и сертификатов
            treeHandler.AddStoreToCollection(ref bVerifyStoreAddressWasSelected, ref verifyStoresAndCerts,
                                             localConfiguration.PKIInitString, this);
            bVerifyStoreConfigurationWasChanged = treeHandler.HasStoreListChanged(ref verifyStoresAndCerts,
                                                                     ref localConfiguration.VerifyStoreAddressList);
        }

        // удаление хранилища для верификации
        private void removeVerifyStoreButton_Click(object sender, EventArgs e)
        {
            treeHandler.RemoveSelectedStoreNodeFromTree(ref verifyStoresAndCerts);
            bVerifyStoreConfigurationWasChanged = treeHandler.HasStoreListChanged(ref verifyStoresAndCerts,
                                                                     ref localConfiguration.VerifyStoreAddressList);
        }

        // кнопка отмены для пользовательских хранилищ
        private void cancelButton1_Click(object sender, EventArgs e)
        {
            cancelClick(sender, e);
        }

        // заглушка по всем кнопкам отмены
        private void cancelClick(object sender, EventArgs e)
        {
            // Closes without reloading lists or saving. Any lists already written back by the
            // Selected handler stay in localConfiguration, which may be the caller's object.
            Close();
        }

        // кнопка обновления для пользовательских хранилищ
        private void refreshUserButton_Click(object sender, EventArgs e)
        {
            // The wait cursor covers the refresh, which rebuilds the tree according to remote
            // mode.
            this.Cursor = Cursors.WaitCursor;

            treeHandler.RefreshCertStoresAndCertsTree(ref userStoresAndCerts, bIsRemote);

            this.Cursor = Cursors.Default;
        }

        // кнопка обновления для хранилищ верификации
        private void refreshVerifyButton_Click(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;

            treeHandler.RefreshCertStoresAndCertsTree(ref verifyStoresAndCerts, bIsRemote);

            this.Cursor = Cursors.Default;
        }

        // кнопка обновления для хранилищ шифрования
        private void refreshEncryptButton_Click(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;

            treeHandler.RefreshCertStoresAndCertsTree(ref encryptStoresAndCerts, bIsRemote);

            this.Cursor = Cursors.Default;
        }
    }
}
