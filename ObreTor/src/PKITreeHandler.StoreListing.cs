using System;
using EOSPKILib;
using Scripting;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ObreTor
{
    /// <summary>
    /// Store and certificate listing through the PKI object. Tree conventions the other half reads:
    /// level 0 store nodes (text = full store address, or the bare store name in the add-store
    /// dialog), level 1 certificate nodes (text = CertID, Tag "VALID" or "INVALID , reason", tool
    /// tip = subject), level 2 detail nodes, among them the node named "HasPrivateKey" when the
    /// certificate has a private key.
    /// </summary>
    partial class PKITreeHandler
    {
        /// <summary>
        /// Fills the add-store dialog's tree with the stores found at the location chosen in the
        /// combo box (0 current user, 1 local machine, 2 service, 3 remote server) and the address
        /// typed in the text box (left out while its Tag marks the demo address). Each store shows
        /// its certificates; the store named strStoreName, if any, is selected.
        /// </summary>
        public bool FillCertificateStoreTree(string strStoreName,
                                             ref TreeView storeTree,
                                             ref Button storeSearch,
                                             ref ComboBox storeLocationComboBox,
                                             ref TextBox storeAddressTextbox,
                                             ref bool bStoreWasSelected)
        {
            string[] locations = new string[] { "sscu", "sslm", "sss", "remote" };
            string strLocation = locations[storeLocationComboBox.SelectedIndex < 0 ? 0 : storeLocationComboBox.SelectedIndex];
            string strAddress = Convert.ToBoolean(storeAddressTextbox.Tag) ? "" : storeAddressTextbox.Text;

            storeTree.Nodes.Clear();
            storeSearch.Enabled = storeLocationComboBox.SelectedIndex != 0;

            Dictionary storeDict = new DictionaryClass() as Dictionary;
            Object key = "StoreLocation";
            Object val = strLocation;
            (storeDict as IDictionary).Add(ref key, ref val);
            key = "StoreAddress";
            val = strAddress;
            (storeDict as IDictionary).Add(ref key, ref val);

            Object storeList = storeDict;
            try
            {
                EosPKI.EnumStore(ref storeList);
            }
            catch (System.Runtime.InteropServices.COMException comEx)
            {
                if (comEx.ErrorCode == unchecked((int)0x80004005))
                {
                    bIsDemoMode = true;
                }
                MessageBoxEx.Show("Не удалось получить список хранилищ по данному адресу!\r\n" +
                                "Сообщение об ошибке: " + comEx.Message,
                                "Ошибка получения списка хранилищ");
                return false;
            }
            catch (System.Exception ex)
            {
                MessageBoxEx.Show("Не удалось получить список хранилищ по данному адресу!\r\n" +
                                "Сообщение об ошибке: " + ex.Message,
                                "Ошибка получения списка хранилищ");
                return false;
            }

            IDictionary stores = (IDictionary)storeList;
            int iStoreCount = Convert.ToInt32(stores["StoreCount"]);
            string strPrefix = strLocation + ":" + (strAddress != "" ? strAddress + "\\" : "");
            TreeNode selectedNode = null;
            for (int i = 1; i <= iStoreCount; i++)
            {
                string strName = Convert.ToString(stores["Store" + i.ToString()]);
                TreeNode node = new TreeNode(strName);
                bool bNoErrors = true;
                try
                {
                    AddCertificatesToNodeCollection(node.Nodes, ref bNoErrors, strPrefix + strName);
                }
                catch (System.ApplicationException ex)
                {
                    node.ToolTipText = ex.Message;
                }
                storeTree.Nodes.Add(node);
                if (strName == strStoreName)
                {
                    selectedNode = node;
                }
            }
            storeTree.ShowNodeToolTips = true;
            MarkCertsWithPrivateKeys(ref storeTree);
            MarkInvalidCerts(ref storeTree);

            if (selectedNode != null)
            {
                storeTree.SelectedNode = selectedNode;
                bStoreWasSelected = true;
            }
            return true;
        }

        /// <summary>
        /// Adds a node per certificate of the store at strFullStoreAddress. bNoErrors is cleared
        /// when the store cannot be listed; a certificate whose information cannot be read is
        /// still added, marked invalid with the error as the reason.
        /// </summary>
        public void AddCertificatesToNodeCollection(TreeNodeCollection nodes, ref bool bNoErrors, string strFullStoreAddress)
        {
            Dictionary storeDict = new DictionaryClass() as Dictionary;
            AddStoreAddrToDict(strFullStoreAddress, ref storeDict);
            Object certList = storeDict;
            try
            {
                EosPKI.EnumCertificates(ref certList);
            }
            catch (System.Runtime.InteropServices.COMException comEx)
            {
                if (comEx.ErrorCode == unchecked((int)0x80004005))
                {
                    bIsDemoMode = true;
                }
                bNoErrors = false;
                throw new System.ApplicationException("Не удалось получить список сертификатов хранилища " + strFullStoreAddress +
                                                      "!\r\nСообщение об ошибке: " + comEx.Message, comEx);
            }

            IDictionary certs = (IDictionary)certList;
            int iCertCount = Convert.ToInt32(certs["CertCount"]);
            for (int i = 1; i <= iCertCount; i++)
            {
                string strCertId = Convert.ToString(certs["CertID" + i.ToString()]);
                TreeNode certNode = new TreeNode(strCertId);
                certNode.Name = strCertId;
                Object info = new DictionaryClass() as Dictionary;
                try
                {
                    EosPKI.GetCertInfo3(strCertId, 1, ref info);
                    IDictionary certInfo = (IDictionary)info;
                    string strSubject = Convert.ToString(certInfo["Description"]);
                    certNode.ToolTipText = strSubject;
                    certNode.Nodes.Add("Владелец: " + strSubject);
                    certNode.Nodes.Add("Издатель: " + Convert.ToString(certInfo["Issuer"]));
                    certNode.Nodes.Add("Серийный номер: " + Convert.ToString(certInfo["Serial"]));
                    certNode.Nodes.Add("Действителен с " + Convert.ToString(certInfo["ValidFrom"]) +
                                       " по " + Convert.ToString(certInfo["ValidTo"]));
                    if (Convert.ToBoolean(certInfo["HasPrivateKey"]))
                    {
                        certNode.Nodes.Add("HasPrivateKey", "Имеется закрытый ключ");
                    }
                    // ValidityNumber holds X509ChainStatusFlags; 16199 stands for none, as in
                    // PrineVia's CertInfo.
                    ulong ulValidity = Convert.ToUInt64(certInfo["ValidityNumber"]);
                    if (ulValidity == 0 || ulValidity == 16199)
                    {
                        certNode.Tag = "VALID";
                    }
                    else
                    {
                        certNode.Tag = "INVALID , " + Convert.ToString(certInfo["Validity"]);
                    }
                }
                catch (System.Exception ex)
                {
                    certNode.Tag = "INVALID , " + ex.Message;
                }
                nodes.Add(certNode);
            }
        }
    }
}
