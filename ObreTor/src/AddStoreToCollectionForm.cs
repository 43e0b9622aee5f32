using System;
using System.Windows.Forms;

namespace ObreTor
{
    public partial class AddStoreToCollectionForm : Form
    {
        EOSPKILib.PKIClass EosPKI = new EOSPKILib.PKIClass();
        public string strStoreAddress = "";
        public bool bStoreAddressWasSelected = false;
        PKITreeHandler treeHandler = null;
        bool bIsRemote = false;

        public AddStoreToCollectionForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raises the caller's demo flag when the tree handler fell back to the demo address. It
        /// never clears the flag, so a true passed in stays true.
        /// </summary>
        public void InitializeForm(ref bool bIsDemoMode, bool bIsRemote, string strPKIInitString)
        {
            this.bIsRemote = bIsRemote;

            // Инициализируем EosPKI
            try
            {
                EosPKI.Init(strPKIInitString);
            }
            catch (Exception exInitPKI)
            {
                // The form is closed before rethrowing. The caller gets an ApplicationException
                // whose InnerException holds the original error.
                this.Close();
                throw new ApplicationException("Не удалось инициализировать EosPKI! Сообщение об ошибке: " + exInitPKI.Message, exInitPKI);
            }

            // Создаём экземпляр класса-исполнителя работы с деревом устройств и выбора хранилищ
            treeHandler = new PKITreeHandler(EosPKI);

            // Starts on the current-user store. The "sscu:" prefix matches the one
            // storeTreeView_AfterSelect builds for combo index 0.
            strStoreAddress = "sscu:My";

            treeHandler.ApplyStoreAddress(strStoreAddress,
                                          ref storeTreeView,
                                          ref storeSearchButton,
                                          ref storeLocationComboBox,
                                          ref storeAddressTextBox,
                                          ref bStoreAddressWasSelected,
                                          ref fullStoreAddresTextBox);

            // Если в процессе создания проекта произошла ошибка (скорее всего - из-за неправильного адреса, переключаемся на использование демонстрационного адреса)
            if (treeHandler.bIsDemoMode == true)
            {
                bIsDemoMode = treeHandler.bIsDemoMode;
            }
        }

        /// <summary>
        /// Обработчик выбора варианта расположения хранилищ
        /// </summary>
        private void storeLocationComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Включим все элементы интерфейса
            storeTreeView.Enabled = true;
            storeAddressTextBox.Enabled = true;
            storeSearchButton.Enabled = true;

            // в любом случае очистим поле ввода адреса
            storeAddressTextBox.Text = "";
            // An earlier pick is dropped, so the caller sees no selection until a store is chosen
            // under the new location.
            bStoreAddressWasSelected = false;

            if (bIsRemote == true)
            {
                // Если выбрано текущее хранилище
                if (storeLocationComboBox.SelectedIndex == 0)
                {
                    // Отобразим только демонстрационное дерево
                    storeTreeView.Enabled = false;
                    storeAddressTextBox.Enabled = false;
                    storeSearchButton.Enabled = false;
                    return; 
                }

                // Если выбран вариант "задать адрес вручную"
                if (storeLocationComboBox.SelectedIndex == 1 && bIsRemote == true)
                {
                    // отобразим только демонстрационное дерево до ввода адреса вручную
                    if (storeAddressTextBox.Text == "")
                    {
                        // Отобразим только демонстрационное дерево 
                        storeTreeView.Enabled = false;
                        return;
                    }

                    if (storeAddressTextBox.Tag != null && (bool)storeAddressTextBox.Tag == true)
                    {
                        // Отобразим только демонстрационное дерево 
                        storeTreeView.Enabled = false;
                        return;
                    }
                }
            }

            treeHandler.FillCertificateStoreTree("", ref storeTreeView, ref storeSearchButton, ref storeLocationComboBox, ref storeAddressTextBox, ref bStoreAddressWasSelected);
        }

        /// <summary>
        /// обработчик выбора хранилища из дерева хранилищ
        /// </summary>
        private void storeTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Включим все элементы интерфейса
            storeTreeView.Enabled = true;
            storeAddressTextBox.Enabled = true;
            storeSearchButton.Enabled = true;

            if (storeTreeView.SelectedNode != null && storeTreeView.SelectedNode.Text != "")
            {
                strStoreAddress = "";

                // Index 3 (remote server) has no case here, so its address starts with the typed
                // text alone.
                switch (storeLocationComboBox.SelectedIndex)
                {
                    case 0: // Текущее хранилище
                        {
                            strStoreAddress = "sscu:";
                            storeAddressTextBox.Enabled = false;
                            storeSearchButton.Enabled = false;
                        }
                        break;

                    case 1: // локальный адрес
                        { strStoreAddress = "sslm:"; }
                        break;

                    case 2: // Служебное хранилище
                        { strStoreAddress = "sss:"; }
                        break;
                }

                // Tag true marks the demo address, which is left out of the result.
                // Convert.ToBoolean treats a null Tag as false, so typed text is used. Example:
                // index 1, text "srv", node "My" gives "sslm:srv\My"; with the demo tag it gives
                // "sslm:My".
                if (Convert.ToBoolean(storeAddressTextBox.Tag) == false)
                {
                    strStoreAddress += storeAddressTextBox.Text;
                    strStoreAddress += "\\";
                }

                strStoreAddress += storeTreeView.SelectedNode.Text;

                fullStoreAddresTextBox.Text = strStoreAddress;
                
                this.bStoreAddressWasSelected = true;
            }
        }

        /// <summary>
        /// для работы с демонстрационным адресом при работе в режиме клиента - очищает адрес, если
        /// в поле ввода помечен демонстрационный адрес (Tag = true).
        /// </summary>
        private void storeAddressTextBox_Click(object sender, EventArgs e)
        {
            // The first click or key press on the demo address wipes it and drops the tag, so
            // anything typed next counts as a real address.
            if (Convert.ToBoolean(storeAddressTextBox.Tag) == true)
            {
                storeAddressTextBox.Tag = false;
                storeAddressTextBox.Clear();
            }
        }

        /// <summary>
        /// для работы с демонстрационным адресом при работе в режиме клиента - очищает адрес, если
        /// в поле ввода помечен демонстрационный адрес (Tag = true).
        /// </summary>
        private void storeAddressTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (Convert.ToBoolean(storeAddressTextBox.Tag) == true)
            {
                storeAddressTextBox.Tag = false;
                storeAddressTextBox.Clear();
            }
        }

        /// <summary>
        /// обработчик нажатия кнопки поиска хранилищ по адресу
        /// </summary>
        private void storeSearchButton_Click(object sender, EventArgs e)
        {
            // Включим все элементы интерфейса
            storeTreeView.Enabled = true;
            storeAddressTextBox.Enabled = true;
            storeSearchButton.Enabled = true;

            // если выбрано текущее хранилище
            if (storeLocationComboBox.SelectedIndex == 0)
            {
                storeAddressTextBox.Enabled = false;
                storeSearchButton.Enabled = false;
                if (bIsRemote == true)
                {
                    // Отобразим только демонстрационное дерево
                    storeTreeView.Enabled = false;
                    return;
                }
            }

            if (storeLocationComboBox.SelectedIndex == 1 && bIsRemote == true)
            {
                // отобразим только демонстрационное дерево до ввода адреса вручную
                if (storeAddressTextBox.Text == "")
                {
                    // Отобразим только демонстрационное дерево
                    storeTreeView.Enabled = false;
                    return;
                }

                if (storeAddressTextBox.Tag != null && (bool)storeAddressTextBox.Tag == true)
                {
                    // Отобразим только демонстрационное дерево
                    storeTreeView.Enabled = false;
                    return;
                }
            }

            // Old nodes are removed before refilling, so stores from the previous address do not
            // remain.
            storeTreeView.Nodes.Clear();
            treeHandler.FillCertificateStoreTree("", ref storeTreeView, ref storeSearchButton, ref storeLocationComboBox, ref storeAddressTextBox, ref bStoreAddressWasSelected);

            string strFullStoreAddress = "";
            // Only the remote-server location gets the "remote:" prefix. The other locations show
            // just the typed text.
            if (storeLocationComboBox.SelectedIndex == 3)
            {
                strFullStoreAddress = "remote:";
            }

            if (Convert.ToBoolean(storeAddressTextBox.Tag) == false)
            {
                strFullStoreAddress += storeAddressTextBox.Text;
            }

            fullStoreAddresTextBox.Text = strFullStoreAddress;
            
            // The refilled tree has no store picked yet, so nothing counts as selected.
            this.bStoreAddressWasSelected = false;

            return;
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void addButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
