/*
 * Keeps a WinForms TreeView in step with a list of certificate store addresses and with the
 * EOSPKILib PKI object. Root nodes are store addresses of the form "location:address\name", and
 * their children are certificates. GetStoreParameters splits those strings. The Fill and Add
 * methods rebuild the tree from a list, and LoadListFromTree reads the list back from the tree.
 * SetCurrentStore packs a list into a Scripting Dictionary for EosPKI. The PageLeft methods check
 * what a wizard page chose and report through ref flags before the page may be left.
 */
using System;
using EOSPKILib;
using Scripting;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ObreTor
{
    partial class PKITreeHandler
    {
        /// <summary>
        /// PKI object given to the constructor. SetCurrentStore here passes the store dictionary to
        /// it.
        /// </summary>
        EOSPKILib.PKIClass EosPKI = null;

        public int iShowErrorMessagesOnCertificateListing = -1;
        /// <summary>
        /// Set to true by SetCurrentStore when EosPKI reports 0x80004005. It is then passed by ref
        /// to the add-store form, so that form can read or change it.
        /// </summary>
        public bool bIsDemoMode = false;

        /// <summary>
        /// Profile type passed to ProfileConfiguration.ReadProfile. It stays -1 when the
        /// one-argument constructor is used.
        /// </summary>
        private int iProfileType = -1;

#region Initialization Funcs

        public PKITreeHandler(EOSPKILib.PKIClass EosPKI, int iProfileType)
        {
            this.EosPKI = EosPKI;
            this.iProfileType = iProfileType;
        }

        public PKITreeHandler(EOSPKILib.PKIClass EosPKI)
        {
            this.EosPKI = EosPKI;
        }

        /// <summary>
        /// Splits a full store address at the first ':' and the last '\'. For "sslm:server\My",
        /// location is "sslm", address is "server" (Substring(5, 11-4-1)) and name is "My"
        /// (Substring(12, 14-11-1)). For "remote:host", everything after the colon becomes the
        /// address and the name stays "".
        /// </summary>
        public void GetStoreParameters(string strFullStoreAddress,
                                          out string strStoreLocation,
                                          out string strStoreAddress,
                                          out string strStoreName)
        {
            strStoreLocation = "";
            strStoreAddress = "";
            strStoreName = "";
            // When there is no colon, location stays "" and the substrings below start at index 1.
            if (strFullStoreAddress != "")
            {
                if (strFullStoreAddress.IndexOf(":") != -1)
                {
                    strStoreLocation = strFullStoreAddress.Substring(0, strFullStoreAddress.IndexOf(":"));
                }

                // A remote location keeps the whole tail as its address, because remote addresses
                // are never split at a backslash.
                if (strStoreLocation != "remote")
                {
                    if (strFullStoreAddress.IndexOf("\\") != -1)
                    {
                        strStoreAddress = strFullStoreAddress.Substring(strStoreLocation.Length + 1, 
                                                                        strFullStoreAddress.LastIndexOf("\\") - strStoreLocation.Length - 1);

                        strStoreName = strFullStoreAddress.Substring(strFullStoreAddress.LastIndexOf("\\") + 1, 
                                                                     strFullStoreAddress.Length - strFullStoreAddress.LastIndexOf("\\") - 1);
                    }
                    else
                    {
                        // With a location but no backslash, the whole tail is the store name, e.g.
                        // "sscu:My" gives an empty address and name "My".
                        strStoreName = strFullStoreAddress.Substring(strStoreLocation.Length + 1, 
                                                                     strFullStoreAddress.Length - strStoreLocation.Length - 1);
                    }
                }
                else
                {
                    strStoreAddress = strFullStoreAddress.Substring(strStoreLocation.Length + 1, 
                                                                    strFullStoreAddress.Length - strStoreLocation.Length - 1);
                }
            }
            else
            {
                // An empty input falls back to the current-user "My" store with no address.
                strStoreAddress = "";
                strStoreLocation = "sscu";
                strStoreName = "My";
            }
        }

        /// <summary>
        /// The first address fills the top-level keys StoreLocation, StoreAddress and StoreName.
        /// Any further addresses go into a nested dictionary under "AdditionalStores" that holds
        /// "Count" and then one sub-dictionary per address. For three addresses, Count is 2, with
        /// keys AdditionalStore1 and AdditionalStore2. The list must hold at least one element,
        /// because index 0 is read without a check.
        /// </summary>
        public bool SetCurrentStore(ref List<string> storeAddress)
        {
            Dictionary storeList = new DictionaryClass() as Dictionary;
            AddStoreAddrToDict(storeAddress[0], ref storeList);
            if (storeAddress.Count > 1)
            {
                Dictionary moreStoresDict = new DictionaryClass() as Dictionary;
                // This check repeats the outer condition, so "Count" is always added inside this
                // branch.
                if (storeAddress.Count > 1)
                {
                    // Count is the number of extra stores, not counting the first one.
                    Object key = "Count";
                    Object val = storeAddress.Count - 1;
                    (moreStoresDict as IDictionary).Add(ref key, ref val);
                }
                for (int i = 1; i < storeAddress.Count; i++)
                {
                    Dictionary addDict = new DictionaryClass() as Dictionary;
                    AddStoreAddrToDict(storeAddress[i], ref addDict);
                    // Keys are numbered from 1, matching the loop index, so they line up with
                    // Count.
                    Object key = "AdditionalStore" + i.ToString();
                    Object val = addDict;
                    (moreStoresDict as IDictionary).Add(ref key, ref val);
                }
                Object storesKey = "AdditionalStores";
                Object storesValue = moreStoresDict;
                (storeList as IDictionary).Add(ref storesKey, ref storesValue);
            }

            try
            {
                EosPKI.SetCurrentStore(storeList);
            }
            catch (System.Runtime.InteropServices.COMException comEx)
            {
                // 0x80004005 is the generic failure HRESULT (E_FAIL). Only this code switches the
                // handler into demo mode. Even so, the error is still shown and false is returned.
                if (comEx.ErrorCode == unchecked((int)0x80004005))
                {
                    bIsDemoMode = true;
                }
                MessageBoxEx.Show("Не удалось установить выбранные хранилища в качестве рабочего!\r\n " +
                                "Сообщение об ошибке: " + comEx.Message + "\r\n" +
                                "Пожалуйста, измените список хранилищ.",
                                "Ошибка получения списка сертификатов");

                return false;
            }
            catch (System.Exception ex)
            {
                MessageBoxEx.Show("Не удалось установить выбранные хранилища в качестве рабочего!\r\n " +
                                "Сообщение об ошибке: " + ex.Message + "\r\n" +
                                "Пожалуйста, измените список хранилищ.",
                                "Ошибка получения списка сертификатов");
                return false;
            }
            return true;
        }
#endregion

#region Page Functions

        /// <summary>
        /// Combo index 0 stands for no profile and clears the current one. Any other entry is read
        /// by its display text and this handler's iProfileType. When that read fails, only a
        /// message is shown and the profile is left as ReadProfile left it.
        /// </summary>
        public void ReadProfileFromBase(ref ProfileConfiguration currentProfile, ref ComboBox profileListComboBox)
        {
            if (profileListComboBox.SelectedIndex != 0)
            {
                string strProfileName = profileListComboBox.SelectedItem.ToString();
                if (!currentProfile.ReadProfile(strProfileName, this.iProfileType))
                {
                    MessageBoxEx.Show("Не удалось прочитать выбранный профиль! Выберите другой профиль!",
                                   "Ошибка чтения профиля");
                    return;
                }
            }
            else
            {
                currentProfile.ClearProfile();
            }
        }

        /// <summary>
        /// Splits the address, puts the location into the combo and the address into the text box,
        /// then rebuilds the store tree for the store name. bStoreWasSelected becomes true only
        /// when the address was non-empty and the tree fill succeeded.
        /// </summary>
        public void ApplyStoreAddress(string strFullCertStoreAddress,
                                   ref TreeView storeTree,
                                   ref Button storeSearch,
                                   ref ComboBox storeLocationComboBox,
                                   ref TextBox storeAddressTextbox,
                                   ref bool bStoreWasSelected,
                                   ref TextBox fullSelectedStoreAddressTextBox)
        {
            // Clears the outputs first, so an early return leaves nothing selected.
            storeAddressTextbox.Text = "";
            fullSelectedStoreAddressTextBox.Text = "";
            bStoreWasSelected = false;
            storeTree.SelectedNode = null;
            if (strFullCertStoreAddress == "")
            {
                storeLocationComboBox.SelectedIndex = 0;
                storeAddressTextbox.Text = "";
            }
            string strAddress = "";
            string strLocation = "";
            string strName = "";
            GetStoreParameters(strFullCertStoreAddress, out strLocation, out strAddress, out strName);
            // Location codes map to combo positions: sscu, ssu and any unknown code go to 0, sslm
            // to 1, sss to 2 and remote to 3.
            switch (strLocation)
            {
                case "sscu":
                    storeLocationComboBox.SelectedIndex = 0;
                    break;
                case "ssu":
                    storeLocationComboBox.SelectedIndex = 0;
                    break;
                case "sslm":
                    storeLocationComboBox.SelectedIndex = 1;
                    break;
                case "sss":
                    storeLocationComboBox.SelectedIndex = 2;
                    break;
                case "remote":
                    storeLocationComboBox.SelectedIndex = 3;
                    break;
                default:
                    storeLocationComboBox.SelectedIndex = 0;
                    break;
            }
            // Tag is true while Text is rewritten. It is set back to false only when a real
            // address was placed in the box, so an empty address leaves Tag true.
            storeAddressTextbox.Tag = true;
            storeAddressTextbox.Clear();
            storeAddressTextbox.Text = strAddress;
            if (strAddress != "")
            {
                storeAddressTextbox.Tag = false;
            }
            // FillCertificateStoreTree is declared in another part of this partial class. If it
            // returns false, bStoreWasSelected stays false.
            if (!FillCertificateStoreTree(strName,
                                       ref storeTree,
                                       ref storeSearch,
                                       ref storeLocationComboBox,
                                       ref storeAddressTextbox,
                                       ref bStoreWasSelected))
            {
                return;
            }
            // An empty address still fills the tree for the default "My" store, but it does not
            // count as a selection.
            if (strFullCertStoreAddress != "")
            {
                bStoreWasSelected = true;
            }
        }

        /// <summary>
        /// Reads EnableRemoteMode from a new ApplicationConfiguration so the rebuild skips stores
        /// that remote mode rejects. It rebuilds the tree from storeAddressList, selects
        /// strUserCertId when found, and expands every store node so the selection can be seen.
        /// </summary>
        public void ApplyCertIdFromProfile(ref string strUserCertId,
                                      ref TreeView treeView,
                                      ref bool bCertificateWasSelected,
                                      ref List<string> storeAddressList)
        {
            ApplicationConfiguration configuration = new ApplicationConfiguration();
            FillCertStoresAndCertsTree(strUserCertId,
                                       ref treeView,
                                       configuration.EnableRemoteMode,
                                       ref storeAddressList,
                                       ref bCertificateWasSelected);

            foreach (TreeNode node in treeView.Nodes)
            {
                node.Expand();
            }
        }

        /// <summary>
        /// Compares the stores now in the tree with storeAddressList, ignoring order. A non-empty
        /// tree list replaces the caller's list by ref only when a change was found.
        /// bStoreConfigurationWasChanged is only ever set to true here and never reset, so an
        /// earlier change is kept.
        /// </summary>
        public bool StoreSelectionPageLeft(ref List<string> storeAddressList,
                                            ref TreeView treeView,
                                            bool bIsRemote,
                                            ref bool bStoreWasSelected,
                                            ref bool bStoreConfigurationWasChanged)
        {
            List<string> newStoreAddressList = new List<string>(0);
            LoadListFromTree(ref treeView, ref newStoreAddressList);
            if (!IsListEqual(ref newStoreAddressList, ref storeAddressList))
            {
                bStoreConfigurationWasChanged = true;
            }
            // An empty tree blocks leaving the page: it returns false after clearing
            // bStoreWasSelected.
            if (newStoreAddressList.Count != 0)
            {
                bStoreWasSelected = true;
                if (bStoreConfigurationWasChanged)
                {
                    // Clears the old list object before the ref is pointed at the new one. Other
                    // holders of the old list therefore see it emptied.
                    storeAddressList.Clear();
                    storeAddressList = newStoreAddressList;
                }
            }
            else
            {
                bStoreWasSelected = false;
                MessageBoxEx.Show("Не выбрано ни одно хранилище сертификатов!" +
                              " Пожалуйста, выберите хотя бы одно хранилище",
                              "Ошибка в коллекции хранилищ");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Decides whether a newly chosen certificate id replaces the stored one. It returns false,
        /// so the page is not left, when no certificate was selected or when the user cancels.
        /// Every other path returns true.
        /// </summary>
        public bool CertSelectionPageLeft(ref bool bCertificateWasSelected,
                                    ref ProfileConfiguration currentProfile,
                                    ref bool bProfileWasChanged,
                                    ref string strOldCertId,
                                    string strNewCertId,
                                    ref TreeView treeView,
                                    ref List<string> storeAddressList)
        {
            if (bCertificateWasSelected)
            {
                // This branch covers a saved, named and typed profile that has not been changed
                // yet. Only here does a different id need confirmation.
                if (currentProfile.strProfileName != "" &&
                    currentProfile.iProfileType != -1 &&
                    bProfileWasChanged == false)
                {
                    if (strOldCertId != "")
                    {
                        // An empty new id with a stored old id changes nothing and keeps the old
                        // id.
                        if (strNewCertId != "")
                        {
                            if (strNewCertId != strOldCertId)
                            {
                                DialogResult dr = MessageBoxEx.Show("Вы уверены, что хотите изменить настройки данного профиля?",
                                                                 "Изменение идентификатора сертификата пользователя",
                                                                 MessageBoxButtons.YesNoCancel);
                                // Yes adopts the new id and marks the profile changed. No restores
                                // the old selection and lets the page be left. Cancel restores it
                                // and blocks leaving.
                                if (dr == DialogResult.Yes)
                                {
                                    strOldCertId = strNewCertId;
                                    bProfileWasChanged = true;
                                }
                                else
                                {
                                    // Rebuilds the tree from storeAddressList and reselects the old id,
                                    // so the displayed selection matches the id that is kept.
                                    ApplyCertIdFromProfile(ref strOldCertId, ref treeView, ref bCertificateWasSelected, ref storeAddressList);
                                    if (dr == DialogResult.Cancel)
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no old id there is nothing to confirm. An empty new id clears the
                        // selection flag, but the method still returns true.
                        if (strNewCertId == "")
                        {
                            bCertificateWasSelected = false;
                        }
                        else
                        {
                            strOldCertId = strNewCertId;
                            bProfileWasChanged = true;
                        }
                    }
                }
                else
                {
                    // For a new or already changed profile, a non-empty id is taken at once
                    // without asking.
                    if (strNewCertId == "")
                    {
                        bCertificateWasSelected = false;
                    }
                    else
                    {
                        strOldCertId = strNewCertId;
                        bProfileWasChanged = true;
                    }
                }
            }
            else
            {
                MessageBoxEx.Show("Не выбран сертификат пользователя! Для продолжения выберите сертификат из списка.",
                               "Ошибка в идентификаторе сертификата пользователя");
                return false;
            }
            return true;
        }
#endregion

#region Tree Manipulation Funcs

        /// <summary>
        /// Adds three string entries in this order: StoreLocation, StoreAddress and StoreName,
        /// taken from GetStoreParameters. This is the per-store layout that SetCurrentStore uses
        /// for both the main store and each extra store.
        /// </summary>
        private void AddStoreAddrToDict(string strFullStoreAddress, ref Dictionary dict)
        {
            string strLocation = "";
            string strAddress = "";
            string strName = "";
            GetStoreParameters(strFullStoreAddress, out strLocation, out strAddress, out strName);

            Object key = "StoreLocation";
            Object val = strLocation;
            (dict as IDictionary).Add(ref  key, ref val);
            key = "StoreAddress";
            val = strAddress;
            (dict as IDictionary).Add(ref key, ref val);
            key = "StoreName";
            val = strName;

            (dict as IDictionary).Add(ref key, ref val);
        }

        /// <summary>
        /// Convenience overload for callers that do not need the success flag. The local flag it
        /// passes is discarded.
        /// </summary>
        public void AddStoreNodeToTree(ref TreeView tree, ref TreeNode node)
        {
            bool bCertStoreWasSelected = true;
            AddStoreNodeToTree(ref tree, ref node, ref bCertStoreWasSelected);
        }

        /// <summary>
        /// bCertStoreWasSelected is false on entry and becomes true only after the node is added
        /// and marked. A thrown duplicate error leaves it false.
        /// </summary>
        public void AddStoreNodeToTree(ref TreeView tree, ref TreeNode node, ref bool bCertStoreWasSelected)
        {
            bCertStoreWasSelected = false;

            // Two stores count as duplicates when their root node texts match exactly. The
            // exception is thrown before any certificates are loaded, so the tree is left
            // unchanged.
            foreach (TreeNode n in tree.Nodes)
            {
                if (n.Text == node.Text)
                {
                    throw new System.ApplicationException("Хранилище не было добавлено в коллекцию, " +
                                                          "так как хранилище с таким адресом уже присутствует в коллекции!");
                }
            }

            bool bNoErrors = true;
            AddCertificatesToNodeCollection(node.Nodes, ref bNoErrors, node.Text);
            tree.Nodes.Add(node);
            tree.ShowNodeToolTips = true;

            // Both marking passes walk every store in the tree, not just the new one. Their own
            // checks keep earlier nodes from being changed twice.
            MarkCertsWithPrivateKeys(ref tree);
            MarkInvalidCerts(ref tree);

            bCertStoreWasSelected = true;
        }

        /// <summary>
        /// Marks any certificate whose Tag is not "VALID" (case ignored) with yellow text on dark
        /// red. A Tag longer than "INVALID " has the rest of its text, e.g. ", expired" from
        /// "INVALID, expired", added to the tooltip.
        /// </summary>
        private void MarkInvalidCerts(ref TreeView tree)
        {
            foreach (TreeNode parentNode in tree.Nodes)
            {
                foreach (TreeNode childNode in parentNode.Nodes)
                {
                    //пометим красным все сертификаты, которые недействительны
                    if (childNode.Tag != null && String.Compare(childNode.Tag.ToString(), "VALID", true) != 0)
                    {
                        string strInvalid = "INVALID ";
                        if (childNode.Tag.ToString().Length > strInvalid.Length)
                        {
                            string strCommaReason = childNode.Tag.ToString().Substring(strInvalid.Length);
                            // The Contains check stops the reason from piling up, because this
                            // pass runs over the whole tree after every store is added.
                            if (!childNode.ToolTipText.Contains(strCommaReason))
                            {
                                childNode.ToolTipText += strCommaReason;
                            }
                        }
                        childNode.BackColor = Color.DarkRed;
                        childNode.ForeColor = Color.Yellow;
                    }
                }
            }
        }

        /// <summary>
        /// A certificate node counts as having a private key when it has a child node whose Name is
        /// "HasPrivateKey". Both that certificate node and the child are set in bold.
        /// </summary>
        private void MarkCertsWithPrivateKeys(ref TreeView tree)
        {
            foreach (TreeNode parentNode in tree.Nodes)
            {
                foreach (TreeNode childNode in parentNode.Nodes)
                {
                    //Executed if the node indeed has a corresponding node describing the presence of a private key
                    if (childNode.Nodes["HasPrivateKey"] != null && (childNode.NodeFont == null || !childNode.NodeFont.Bold))
                    {
                        childNode.NodeFont = new Font(tree.Font, FontStyle.Bold);
                        childNode.Nodes["HasPrivateKey"].NodeFont = new Font(tree.Font, FontStyle.Bold);
                    }
                }
            }
        }

        /// <summary>
        /// Works when a certificate node is selected too: the selection climbs to its root store
        /// node, and that whole store is removed after a Yes answer. Doing nothing when nothing is
        /// selected avoids the confirmation prompt.
        /// </summary>
        public void RemoveSelectedStoreNodeFromTree(ref TreeView treeView)
        {
            if (treeView.SelectedNode != null)
            {
                while (treeView.SelectedNode.Level > 0)
                {
                    //Move from certificate node up to the root store node
                    treeView.SelectedNode = treeView.SelectedNode.Parent;
                }

                DialogResult dr = MessageBoxEx.Show("Вы действительно хотите удалить данное хранилище сертификатов из списка хранилищ?",
                                                 "", MessageBoxButtons.YesNo);

                if (dr == DialogResult.Yes)
                {
                    treeView.Nodes.Remove(treeView.SelectedNode);
                }
            }
        }

        /// <summary>
        /// Overload that keeps the certificate-selection result and gives the callee a throwaway
        /// destination list.
        /// </summary>
        public void FillCertStoresAndCertsTree(string strUserCertId,
                                               ref TreeView dstTreeView,
                                               bool bIsRemote,
                                               ref List<string> srcList,
                                               ref bool bCertWasSelected)
        {
            List<string> dstList = new List<string>(0);
            FillCertStoresAndCertsTree(strUserCertId,
                                        ref dstTreeView,
                                        bIsRemote,
                                        ref srcList,
                                        ref dstList,
                                        ref bCertWasSelected);
        }

        /// <summary>
        /// Reports success as "at least one store node survived the rebuild", whatever errors came
        /// up for individual stores.
        /// </summary>
        public void FillCertStoresAndCertsTree(ref TreeView dstTreeView,
                                               bool bIsRemote,
                                               ref List<string> srcList,
                                               ref bool bCertStoreWasSelected)
        {
            bCertStoreWasSelected = false;
            FillCertStoresAndCertsTree(ref dstTreeView, bIsRemote, ref srcList);
            if (dstTreeView.Nodes.Count > 0)
            {
                bCertStoreWasSelected = true;
            }
        }

        /// <summary>
        /// Rebuilds without selecting a certificate. The true passed in for the flag is reset
        /// inside the callee.
        /// </summary>
        public void FillCertStoresAndCertsTree(ref TreeView dstTreeView,
                                               bool bIsRemote,
                                               ref List<string> srcList)
        {
            List<string> dstList = new List<string>(0);
            bool bCertWasSelected = true;
            FillCertStoresAndCertsTree("", ref dstTreeView, bIsRemote, ref srcList, ref dstList, ref bCertWasSelected);
        }

        public void FillCertStoresAndCertsTree(ref TreeView dstTreeView,
                                               bool bIsRemote,
                                               ref List<string> srcList,
                                               ref List<string> dstList)
        {
            bool bCertWasSelected = true;
            FillCertStoresAndCertsTree("", ref dstTreeView, bIsRemote, ref srcList, ref dstList, ref bCertWasSelected);
        }

        /// <summary>
        /// Clears the tree, points dstList at srcList by ref, and adds one root node per address.
        /// Stores that are rejected or that fail are reported in a message box and skipped, so the
        /// tree may end up with fewer nodes than srcList has entries. After each store is added, it
        /// tries to select strUserCertId until a match is found.
        /// </summary>
        public void FillCertStoresAndCertsTree(string strUserCertId, 
                                               ref TreeView dstTreeView, 
                                               bool bIsRemote,
                                               ref List<string> srcList,
                                               ref List<string> dstList,
                                               ref bool bCertWasSelected)
        {
            bCertWasSelected = false;

            dstTreeView.Nodes.Clear();
            // The old destination list is cleared before the ref is redirected to srcList.
            dstList.Clear();
            dstList = srcList;

            if (srcList.Count == 0)
            {
                return;
            }

            foreach (string strFullStoreAddress in srcList)
            {
                if (bIsRemote == true)
                {
                    //Skip the current user's stores, which are not available in remote mode
                    string strStoreLocation = "";
                    string strStoreAddress = "";
                    string strStoreName = "";
                    GetStoreParameters(strFullStoreAddress,
                                     out strStoreLocation,
                                     out strStoreAddress,
                                     out strStoreName);
                    if (bIsRemote == true)
                    {
                        // In remote mode, current-user stores and local-machine stores without an
                        // address are rejected, e.g. "sscu:My" or "sslm:My", while "sslm:host\My"
                        // is accepted.
                        if ((strStoreLocation == "sscu") || ((strStoreLocation == "sslm") && (strStoreAddress == "")))
                        {
                            MessageBoxEx.Show("Хранилище для сертификатов по адресу " + strFullStoreAddress + 
                                            " является хранилищем текущей учетной записи пользователя.\r\n" +
                                            "Данный вариант настройки недоступен в удаленном режиме, хранилище не будет добавлено в коллекцию",
                                            "Ошибка выбора расположения хранилища сертификатов",
                                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            continue;
                        }
                    }
                }
                try
                {
                    TreeNode node = new TreeNode(strFullStoreAddress);
                    AddStoreNodeToTree(ref dstTreeView, ref node);
                }
                catch (System.Exception ex)
                {
                    // Duplicate addresses from AddStoreNodeToTree end up here. The loop then goes
                    // on with the next address.
                    MessageBoxEx.Show(ex.Message, "Ошибка добавления хранилища в коллекцию хранилищ");
                }
                // Searches again after each added store, and stops once a match is found. An empty
                // id never triggers a search.
                if (!bCertWasSelected)
                {
                    if (String.Compare(strUserCertId, "") != 0)
                    {
                        bCertWasSelected = SelectCertificateInTree(ref dstTreeView, strUserCertId);
                    }
                }
            }
            // Warns only when an id was asked for and no store held it.
            if (!bCertWasSelected)
            {
                if (String.Compare(strUserCertId, "") != 0)
                {
                    MessageBoxEx.Show("Сертификат, указанный в профиле отсутствует в хранилищах, входящих в коллекцию, или указан неверный идентификатор сертификата пользователя!" +
                                    "\r\nНеобходимо заново выбрать сертификат пользователя",
                                    "Ошибка идентификатора сертификата пользователя");
                }
            }
        }

        /// <summary>
        /// Looks only at the second level, i.e. certificates under store roots, and compares node
        /// Text with the id exactly. The first match in root order is selected, and both loops
        /// stop. It returns false and leaves the selection unchanged when nothing matches.
        /// </summary>
        public bool SelectCertificateInTree(ref TreeView treeView, string strUserCertId)
        {
            bool bCertWasSelected = false;
            foreach (TreeNode parentNode in treeView.Nodes)
            {
                bool bCertWasFound = false;
                foreach (TreeNode node in parentNode.Nodes)
                {
                    if (node.Text == strUserCertId)
                    {
                        treeView.SelectedNode = node;
                        bCertWasSelected = true;
                        bCertWasFound = true;
                        break;
                    }
                }
                if (bCertWasFound)
                {
                    break;
                }
            }
            return bCertWasSelected;
        }

        /// <summary>
        /// Rebuilds dstList from the root node texts in tree order. The uniqueness check drops
        /// repeated addresses.
        /// </summary>
        public void LoadListFromTree(ref TreeView srcTreeView, ref List<string> dstList)
        {
            dstList.Clear();
            foreach (TreeNode node in srcTreeView.Nodes)
            {
                // Проверка на уникальность
                if (!dstList.Contains(node.Text))
                {
                    dstList.Add(node.Text);
                }
            }
        }

        /// <summary>
        /// Opens the add-store dialog as modal to owner. A store is added only on OK when the form
        /// reports that an address was chosen. Errors, including the duplicate-address exception,
        /// are shown as a message rather than passed on.
        /// </summary>
        public void AddStoreToCollection(ref bool bStoreAddressWasSelected, ref TreeView treeView, string strPKIInitString, System.Windows.Forms.IWin32Window owner)
        {
            ApplicationConfiguration configuration = new ApplicationConfiguration();
            try
            {
                AddStoreToCollectionForm storeAddForm = new AddStoreToCollectionForm();
                // bIsDemoMode is passed by ref so the form works with this handler's flag.
                storeAddForm.InitializeForm(ref bIsDemoMode, configuration.EnableRemoteMode, strPKIInitString);
                DialogResult dr = storeAddForm.ShowDialog(owner);
                if (dr == DialogResult.OK && storeAddForm.bStoreAddressWasSelected)
                {
                    TreeNode node = new TreeNode(storeAddForm.strStoreAddress);
                    AddStoreNodeToTree(ref treeView, ref node, ref bStoreAddressWasSelected);
                }
            }
            catch (System.Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Ошибка добавления хранилища в коллекцию хранилищ");
            }
        }

        /// <summary>
        /// Returns true when the stores in the tree differ from list, compared as in IsListEqual,
        /// so order does not matter.
        /// </summary>
        public bool HasStoreListChanged(ref TreeView tree, ref List<string> list)
        {
            bool bCertStoreConfigurationWasChanged = false;
            List<string> storeList = new List<string>(0);
            LoadListFromTree(ref tree, ref storeList);
            if (!IsListEqual(ref storeList, ref list))
            {
                bCertStoreConfigurationWasChanged = true;
            }
            return bCertStoreConfigurationWasChanged;
        }

        /// <summary>
        /// Checks counts first and then that every element of list1 is in list2. Order is ignored.
        /// Duplicates are not counted: {a,a,b} and {a,b,b} count as equal.
        /// </summary>
        private bool IsListEqual(ref List<string> list1, ref List<string> list2)
        {
            bool bEqual = true;

            if (list1.Count != list2.Count)
            {
                return false;
            }

            foreach (string strListElement in list1)
            {
                if (!list2.Contains(strListElement))
                {
                    bEqual = false;
                    break;
                }
            }
            return bEqual;
        }

        /// <summary>
        /// Takes the current root addresses, then rebuilds the tree from them so certificate lists
        /// and markings are fresh. Any previous certificate selection is lost. In remote mode,
        /// stores that remote mode rejects drop out of the tree.
        /// </summary>
        public void RefreshCertStoresAndCertsTree(ref TreeView treeView, bool bIsRemote)
        {
            List<string> list = new List<string>(0);
            foreach (TreeNode node in treeView.Nodes)
            {
                list.Add(node.Text);
            }
            FillCertStoresAndCertsTree(ref treeView, bIsRemote, ref list);
        }
        #endregion
    }
}
