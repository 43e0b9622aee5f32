/*
 * Shows the profiles kept in one folder as a checkable tree grouped by profile type, with each
 * profile's settings in its tooltip, and deletes the checked ones after the user confirms. The
 * caller builds the form with the folder path and then calls FillProfileTree, which creates the
 * ProfileConfiguration held in profileLister and builds the tree; the delete handler reuses that
 * same object, so FillProfileTree must run before the delete button is used. Checking a root or
 * type node cascades to its children, and the delete handler maps each type node's Name back to a
 * profile type. Deletion ends with a full rebuild of the tree, while TopMost is raised once on the
 * first fill and cleared whenever the form gets focus.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace ObreTor
{
    public partial class ProfileDeleteForm : Form
    {
        /// <summary>
        /// True until the first FillProfileTree call sets TopMost; later refills after a deletion
        /// see false and leave TopMost alone.
        /// </summary>
        private bool bIsFirstInit=true;     //TopMost устанавливается в первый раз при открытии формы
        /// <summary>
        /// Created anew by every FillProfileTree call. The delete handler also uses it for reads
        /// that overwrite its loaded profile state, so its fields hold whatever profile was read
        /// last.
        /// </summary>
        private ProfileConfiguration profileLister;
        /// <summary>
        /// Folder handed to ProfileConfiguration; set once by the constructor.
        /// </summary>
        private string strProfileFolder="";
        //=============================================================================
        public ProfileDeleteForm(string strProfileFolder)
        {
            // Must come first, because it creates the controls and attaches the AfterCheck, Click
            // and GotFocus handlers used below. The constructor does not fill the tree; that is
            // left to FillProfileTree.
            InitializeComponent();
            //В коде принудительно расширяем свойство TopMost только данный окном и дочерними окнами. 
            //В результате при срабатывании функции системы Windows отображения подсказки работы со смарт-картой (ShowBalloonTip)    
            //окно с подсказкой она перекроет данной формой
            //Без этого BalloonTip будет полностью скрыт формой, если данная форма будет показываться с параметром TopMost=true,
            //или она позади формы, если TopMost=false
            this.TopLevel = true;

            this.strProfileFolder = strProfileFolder;
        }
        //========================================================
        //Заполняем дерево профилей
        public void FillProfileTree()
        {
            //Создаем корневые узлы типов профилей
            TreeNode treeRootSignDoc = new TreeNode("Профили создания подписи");
            // The order of the eight type nodes in the array on the root below fixes their
            // indexes: 0 create signature, 1 add signature, 2 co-sign, 3 verify, 4 encrypt, 5
            // decrypt, 6 sign and encrypt, 7 decrypt and verify. The switch further down adds
            // profiles by these hard-coded indexes, so reordering the array puts profiles under
            // the wrong headings.
            TreeNode treeRootAddSign = new TreeNode("Профили добавления подписи к существующей");
            TreeNode treeRootCoSignDoc = new TreeNode("Профили создания заверяющей подписи");
            TreeNode treeRootVerifyDoc = new TreeNode("Профили проверки подписи");
            TreeNode treeRootEncryptDoc = new TreeNode("Профили шифрования");
            TreeNode treeRootDecryptDoc = new TreeNode("Профили расшифровывания");
            TreeNode treeRootSignEncryptDoc = new TreeNode("Профили подписи и шифрования");
            TreeNode treeRootDecryptVerifyDoc = new TreeNode("Профили расшифровывания и проверки подписи");
            TreeNode treeRootAll = new TreeNode("Все профили", new TreeNode[] { treeRootSignDoc,treeRootAddSign,treeRootCoSignDoc, treeRootVerifyDoc, treeRootEncryptDoc, treeRootDecryptDoc, 
                                                                treeRootSignEncryptDoc,treeRootDecryptVerifyDoc});
            //Заносим имена тегов в свойство Name узлов для последующего использования тегов в ф-циях чтения параметров профиля
            treeRootSignDoc.Name = "signatureCreationProfiles";
            treeRootSignDoc.Text = "Профили создания подписи"; 
            treeRootAddSign.Name = "addSignatureProfiles";
            treeRootAddSign.Text = "Профили добавления подписи к существующей"; 
            treeRootCoSignDoc.Name = "coSignProfiles";
            treeRootCoSignDoc.Text = "Профили создания заверяющей подписи";
            treeRootVerifyDoc.Name = "signatureVerificationProfiles";
            treeRootVerifyDoc.Text = "Профили проверки подписи";
            treeRootEncryptDoc.Name = "encryptionProfiles";
            treeRootEncryptDoc.Text = "Профили шифрования";
            treeRootDecryptDoc.Name = "decryptionProfiles";
            treeRootDecryptDoc.Text = "Профили расшифровывания";
            treeRootSignEncryptDoc.Name = "signAndEncryptProfiles";
            treeRootSignEncryptDoc.Text = "Профили подписи и шифрования";
            treeRootDecryptVerifyDoc.Name = "decryptAndVerifyProfiles";
            treeRootDecryptVerifyDoc.Text = "Профили расшифровывания и проверки подписи";
            // The delete handler reads Name only on the eight type nodes, so the root's Name is
            // not mapped to any profile type there.
            treeRootAll.Name = "allProfiles";
            treeRootAll.Text = "Все профили";

            //Добавляем корневые узлы на форму
            this.profilesTreeView.Nodes.AddRange(new TreeNode[] { treeRootAll});

            //Получаем список профилей
            profileLister = new ProfileConfiguration(this.strProfileFolder);
            // Called with -1. Any entry whose iProfileType matches none of the cases in the switch
            // below gets no node in the tree.
            List<ProfileConfiguration.ProfileIndex> profilesList = profileLister.GetProfileListByType(-1);
            //Перебираем профили, имеющиеся в папке
            TreeNode treeTmpNode = null;
            // Reset to empty for each profile, so tooltip text never carries over from the
            // previous one.
            string strNodeTooltip;
            foreach (ProfileConfiguration.ProfileIndex curProfile in profilesList)
            {
                //Считываем параметры очередного профиля
                strNodeTooltip = "";
                // Loads this profile into the typed parameter fields of profileLister that the
                // switch reads. It must run before the switch, or the tooltip would show the
                // previous profile's values.
                profileLister.ReadProfile(curProfile.strProfileName, curProfile.iProfileType);
                //В зависимости от типа профиля выводим его в соответствующую ветку с параметрами
                switch(curProfile.iProfileType)
                {
                    case (int)ProfileConfiguration.ProfileTypes.SignProfile:
                        // Each tooltip is built line by line with "\r\n" separators, and the last
                        // appended line has none, so no tooltip ends with an empty line.
                        strNodeTooltip += "Идентификатор сертификата пользователя: " + profileLister.signatureParams.strUserCert + "\r\n";
                        if (profileLister.signatureParams.bUseAttachedSignature)
                        {
                            strNodeTooltip += "Используется режим создания присоединенной подписи\r\n";
                        }
                        if (profileLister.signatureParams.bUseBase64)
                        {
                            strNodeTooltip += "Используется режим сохранения подписи в закодированном в Base64 виде\r\n";
                        }
                        strNodeTooltip += "Папка для сохранения полученных подписей: " + profileLister.signatureParams.strSignatureFolder + "\r\n";
                        strNodeTooltip += "Расширение файлов для сохранения полученных подписей: " + profileLister.signatureParams.strSignatureFileMask;
                        treeTmpNode = new TreeNode(curProfile.strProfileName);
                        treeTmpNode.ToolTipText = strNodeTooltip;
                        // Nodes[0] is the single root, and Nodes[0] inside it is the
                        // create-signature branch. The same pattern below uses indexes 4, 5, 3, 6,
                        // 7, 1 and 2 for the other types.
                        this.profilesTreeView.Nodes[0].Nodes[0].Nodes.Add(treeTmpNode);
                        break;
                    case (int)ProfileConfiguration.ProfileTypes.EncryptProfile:
                        strNodeTooltip += "Идентификатор сертификата пользователя: " + profileLister.encryptionParams.strUserCert + "\r\n";
                        strNodeTooltip += "Список идентификаторов сертификатов получателей:\r\n";
                        foreach(string strRecipientCertId in profileLister.encryptionParams.strRecepientCertificatesList)
                        {
                            // Each recipient certificate ID goes on its own line, indented with
                            // seven spaces under the heading line. An empty list leaves only the
                            // heading.
                            strNodeTooltip += "       " + strRecipientCertId + "\r\n";
                        }
                        if(profileLister.encryptionParams.bUseBase64)
                        {
                            strNodeTooltip += "Используется режим сохранения зашифрованного контейнера в закодированном в Base64 виде\r\n";
                        }
                        strNodeTooltip += "Папка для сохранения полученных зашифрованных контейнеров: " + profileLister.encryptionParams.strEncryptedContainerFolder + "\r\n";
                        strNodeTooltip += "Расширение файлов для сохранения полученных зашифрованных контейнеров: " + profileLister.encryptionParams.strEncryptedContainerFileMask;
                        treeTmpNode = new TreeNode(curProfile.strProfileName);
                        treeTmpNode.ToolTipText = strNodeTooltip;
                        this.profilesTreeView.Nodes[0].Nodes[4].Nodes.Add(treeTmpNode);
                        break;
                    case (int)ProfileConfiguration.ProfileTypes.DecryptProfile:
                        strNodeTooltip += "Идентификатор сертификата пользователя: " + profileLister.decryptionParams.strUserCert + "\r\n";
                        strNodeTooltip += "Папка для сохранения полученных расшифрованных файлов: " + profileLister.decryptionParams.strDecryptedFilesFolder + "\r\n";
                        strNodeTooltip += "Расширение файлов для зашифрованных контейнеров: " + profileLister.decryptionParams.strEncryptedContainerFileMask;
                        treeTmpNode = new TreeNode(curProfile.strProfileName);
                        treeTmpNode.ToolTipText = strNodeTooltip;
                        this.profilesTreeView.Nodes[0].Nodes[5].Nodes.Add(treeTmpNode);
                        break;
                    case (int)ProfileConfiguration.ProfileTypes.VerifyProfile:
                        if (profileLister.signatureVerificationParams.bUseAttachedSignature)
                        {
                            strNodeTooltip += "Используется режим проверки присоединенной подписи\r\n";
                        }
                        strNodeTooltip += "Адрес хранилища сертификатов отправителей подписей: " + profileLister.signatureVerificationParams.strSignatureSenderCertStore;
                        treeTmpNode = new TreeNode(curProfile.strProfileName);
                        treeTmpNode.ToolTipText = strNodeTooltip;
                        this.profilesTreeView.Nodes[0].Nodes[3].Nodes.Add(treeTmpNode);
                        break;
                    case (int)ProfileConfiguration.ProfileTypes.SignAndEncryptProfile:
                        strNodeTooltip += "Имя профиля операции создания подписи: " + profileLister.signAndEncryptParams.strSignatureProfileName + "\r\n";
                        strNodeTooltip += "Имя профиля операции шифрования: " + profileLister.signAndEncryptParams.strEncryptionProfileName;
                        treeTmpNode = new TreeNode(curProfile.strProfileName);
                        treeTmpNode.ToolTipText = strNodeTooltip;
                        this.profilesTreeView.Nodes[0].Nodes[6].Nodes.Add(treeTmpNode);
                        break;
                    case (int)ProfileConfiguration.ProfileTypes.DecryptAndVerifyProfile:
                        strNodeTooltip += "Имя профиля операции расшифровывания: " + profileLister.decryptAndVerifyParams.strDecryptionProfileName + "\r\n";
                        strNodeTooltip += "Имя профиля операции проверки подписи: " + profileLister.decryptAndVerifyParams.strSignatureVerificationProfileName;
                        treeTmpNode = new TreeNode(curProfile.strProfileName);
                        treeTmpNode.ToolTipText = strNodeTooltip;
                        this.profilesTreeView.Nodes[0].Nodes[7].Nodes.Add(treeTmpNode);
                        break;   
                    case (int)ProfileConfiguration.ProfileTypes.AddSignProfile:
                        strNodeTooltip += "Идентификатор сертификата пользователя: " + profileLister.signatureParams.strUserCert + "\r\n";
                        // The verification profile line is added only when the name is not the
                        // empty string, so add-signature and co-sign tooltips may have one line
                        // fewer than create-signature ones.
                        if(profileLister.signatureParams.strSignatureVerificationProfileName!="")
                        {
                            strNodeTooltip += "Имя профиля для проверки подписи: " + profileLister.signatureParams.strSignatureVerificationProfileName + "\r\n";
                        }
                        strNodeTooltip += "Папка для сохранения полученных подписей: " + profileLister.signatureParams.strSignatureFolder + "\r\n";
                        strNodeTooltip += "Расширение файлов для сохранения полученных подписей: " + profileLister.signatureParams.strSignatureFileMask;
                        treeTmpNode = new TreeNode(curProfile.strProfileName);
                        treeTmpNode.ToolTipText = strNodeTooltip;
                        this.profilesTreeView.Nodes[0].Nodes[1].Nodes.Add(treeTmpNode);
                        break;
                    case (int)ProfileConfiguration.ProfileTypes.CoSignProfile:
                        strNodeTooltip += "Идентификатор сертификата пользователя: " + profileLister.signatureParams.strUserCert + "\r\n";
                        if(profileLister.signatureParams.strSignatureVerificationProfileName!="")
                        {
                            strNodeTooltip += "Имя профиля для проверки подписи: " + profileLister.signatureParams.strSignatureVerificationProfileName + "\r\n";
                        }
                        strNodeTooltip += "Папка для сохранения полученных подписей: " + profileLister.signatureParams.strSignatureFolder + "\r\n";
                        strNodeTooltip += "Расширение файлов для сохранения полученных подписей: " + profileLister.signatureParams.strSignatureFileMask;
                        treeTmpNode = new TreeNode(curProfile.strProfileName);
                        treeTmpNode.ToolTipText = strNodeTooltip;
                        this.profilesTreeView.Nodes[0].Nodes[2].Nodes.Add(treeTmpNode);
                        break;
                }
            }

            // Runs on every fill, including the refill after a deletion, so the tree is always
            // shown fully expanded.
            this.profilesTreeView.ExpandAll();
            // Called once the tree is complete, on every call including the refill after deletion.
            LoadFormHandler.StopThread();
            if (bIsFirstInit)
            {
                // Only the first fill raises TopMost; ProfileDeleteForm_GotFocus lowers it again,
                // and the flag keeps later refills from raising it once more.
                this.TopMost = true;
                bIsFirstInit = false;
            }
        }
        //========================================================
        private void profilesTreeView_AfterCheck(object sender, TreeViewEventArgs e)
        {
            // Level 0 is the root, level 1 a profile type, and level 2 a single profile; level-2
            // nodes fall through the switch and change nothing.
            int iNodeLevel = e.Node.Level;
            switch (iNodeLevel)
            {
                case 0:     //Все профили
                    foreach(TreeNode node in e.Node.Nodes)
                    {
                        // Setting Checked on a child raises AfterCheck for that child as well, so
                        // checking the root reaches all three levels: the root sets the eight type
                        // nodes, and each of those sets its own profiles. Unchecking a single
                        // profile does not change its parent's check box.
                        node.Checked = e.Node.Checked;
                    }
                    break;
                case 1:     //Профили одного типа
                    foreach(TreeNode node in e.Node.Nodes)
                    {
                        node.Checked = e.Node.Checked;
                    }
                    break;
            }
        } 
        //========================================================
        //Кнопка "Удалить"
        private void button1_Click(object sender, EventArgs e)
        {
            //Предупреждение
            if (MessageBoxEx.Show("Вы действительно хотите удалить выбранные профили?", "Внимание! Данную операцию нельзя отменить!",
                MessageBoxButtons.YesNo, MessageBoxIcon.None) != DialogResult.Yes)
                return;
            
            //Перебираем первый род путей к файлам с профилями - все сразу
            foreach (TreeNode rootNode in profilesTreeView.Nodes)
            {
                //Перебираем второй род путей к файлам с профилями - по типам профилей
                foreach (TreeNode branchNode in rootNode.Nodes)
                {
                    //Получаем тип текущего семейства профилей по его имени
                    int iProfile = -1;
                    // Turns the branch's Name, set in FillProfileTree, back into a ProfileTypes
                    // value. A name matching no case leaves iProfile at -1, which is then passed
                    // to DeleteProfile unchanged.
                    switch(branchNode.Name)
                    {
                        case "signatureCreationProfiles": iProfile = (int)ProfileConfiguration.ProfileTypes.SignProfile; break;
                        case "encryptionProfiles": iProfile = (int)ProfileConfiguration.ProfileTypes.EncryptProfile; break;
                        case "decryptionProfiles": iProfile = (int)ProfileConfiguration.ProfileTypes.DecryptProfile; break;
                        case "signatureVerificationProfiles": iProfile = (int)ProfileConfiguration.ProfileTypes.VerifyProfile; break;
                        case "signAndEncryptProfiles": iProfile = (int)ProfileConfiguration.ProfileTypes.SignAndEncryptProfile; break;
                        case "decryptAndVerifyProfiles": iProfile = (int)ProfileConfiguration.ProfileTypes.DecryptAndVerifyProfile; break;
                        case "addSignatureProfiles": iProfile = (int)ProfileConfiguration.ProfileTypes.AddSignProfile; break;
                        case "coSignProfiles": iProfile = (int)ProfileConfiguration.ProfileTypes.CoSignProfile; break;
                    }

                    //Перебираем все узлы дерева файлов с профилями
                    foreach (TreeNode currentNode in branchNode.Nodes)
                    {
                        //Если профиль отмечен, то удаляем его
                        if (currentNode.Checked)
                        {
                            // Nodes with null or empty text are skipped, so only named profiles
                            // reach the default check and DeleteProfile.
                            if (currentNode.Text != null && currentNode.Text != "")
                            {
                                //Дополнительно проверяем каждый из удаляемых профилей на то, что он выдается для обработки контекстным меню, 
                                //и если да, то переключаем его на профиль по умолчанию для контекстного меню
                                ApplicationConfiguration appConfiguration=new ApplicationConfiguration();
                                // Only the create-signature, encryption and decryption types have
                                // a context-menu default to check; every other type goes straight
                                // to DeleteProfile.
                                switch (iProfile)
                                {
                                    case (int)ProfileConfiguration.ProfileTypes.SignProfile:

                                        // The value it is compared with is the last profile index
                                        // plus one plus the operation's enum value. For example,
                                        // with a last index of 9 and an operation value of 2 it is
                                        // 12. When the saved default already equals that value,
                                        // the read and the name comparison are skipped.
                                        if (appConfiguration.DefaultSignProfile != profileLister.GetLastProfileIndex() + 1 + (int)Program.OperationType.Sign)
                                        {
                                            // ReadProfileByIndex overwrites the profile state in
                                            // profileLister. If it fails, only the message box is
                                            // shown and the name comparison and deletion still
                                            // run.
                                            if (!profileLister.ReadProfileByIndex(appConfiguration.DefaultSignProfile))
                                                MessageBoxEx.Show("Не удалось прочитать параметры профиля с индексом " + appConfiguration.DefaultSignProfile + ". Работа приложения будет прервана", "Ошибка удаления профиля");
                                            // String.Compare with two arguments is case-sensitive,
                                            // so the default is changed only when its name matches
                                            // the node text exactly, with the same letter case.
                                            if (String.Compare(profileLister.strProfileName, currentNode.Text) == 0)
                                            {
                                                // Points the create-signature default at the
                                                // computed value and saves the configuration at
                                                // once, before this profile is deleted.
                                                appConfiguration.DefaultSignProfile = profileLister.GetLastProfileIndex() + 1 + (int)Program.OperationType.Sign;
                                                appConfiguration.SaveCurrentConfiguration();
                                            }
                                        }
                                        break;

                                    case (int)ProfileConfiguration.ProfileTypes.EncryptProfile:

                                        // Same check as for create-signature profiles, but on the
                                        // encryption default and with the Encrypt operation value
                                        // in the computed index.
                                        if (appConfiguration.DefaultEncryptProfile != profileLister.GetLastProfileIndex() + 1 + (int)Program.OperationType.Encrypt)
                                        {
                                            if (!profileLister.ReadProfileByIndex(appConfiguration.DefaultEncryptProfile))
                                                MessageBoxEx.Show("Не удалось прочитать параметры профиля с индексом " + appConfiguration.DefaultEncryptProfile + ". Работа приложения будет прервана", "Ошибка удаления профиля");
                                            if (String.Compare(profileLister.strProfileName, currentNode.Text) == 0)
                                            {
                                                appConfiguration.DefaultEncryptProfile = profileLister.GetLastProfileIndex() + 1 + (int)Program.OperationType.Encrypt;
                                                appConfiguration.SaveCurrentConfiguration();
                                            }
                                        }
                                        break;

                                    case (int)ProfileConfiguration.ProfileTypes.DecryptProfile:

                                        // Same check again for the decryption default, using the
                                        // Decrypt operation value.
                                        if (appConfiguration.DefaultDecryptProfile != profileLister.GetLastProfileIndex() + 1 + (int)Program.OperationType.Decrypt)
                                        {
                                            if (!profileLister.ReadProfileByIndex(appConfiguration.DefaultDecryptProfile))
                                                MessageBoxEx.Show("Не удалось прочитать параметры профиля с индексом " + appConfiguration.DefaultDecryptProfile + ". Работа приложения будет прервана", "Ошибка удаления профиля");
                                            if (String.Compare(profileLister.strProfileName, currentNode.Text) == 0)
                                            {
                                                appConfiguration.DefaultDecryptProfile = profileLister.GetLastProfileIndex() + 1 + (int)Program.OperationType.Decrypt;
                                                appConfiguration.SaveCurrentConfiguration();
                                            }
                                        }
                                        break;

                                }
                                //Производим удаление выделенного профиля
                                if (!profileLister.DeleteProfile(currentNode.Text, iProfile))
                                    MessageBoxEx.Show("Не удалось удалить профиль с именем " + currentNode.Text + ". Работа приложения будет прервана", "Ошибка удаления профиля");
                            }
                        }
                    }
                }
            }

            //Перезаполняем список профилей
            bool bIsRootExpanded=profilesTreeView.Nodes[0].IsExpanded;
            // Clearing is required before the refill: FillProfileTree appends a new root and
            // addresses profiles through Nodes[0]. Without Clear, Nodes[0] would still be the old
            // root, so every profile would be added to it a second time and an extra empty root
            // would follow.
            profilesTreeView.Nodes.Clear();
            // The tree is left unchanged while the loops above walk it and is rebuilt only here,
            // after all deletions. The rebuild reads the folder again, so deleted profiles no
            // longer appear and all check marks are cleared.
            FillProfileTree();
            if(bIsRootExpanded)
            {
                // FillProfileTree has already expanded the whole tree, so this call changes
                // nothing unless the expansion done by the refill changes.
                profilesTreeView.Nodes[0].Expand();
            }
        }
        //========================================================
        //Кнопка "Отмена"
        private void button2_Click(object sender, EventArgs e)
        {
            // The designer also sets DialogResult.Cancel on this button and makes it the form's
            // CancelButton, so Escape triggers it as well.
            this.Close();
        }
        //========================================================
        private void ProfileDeleteForm_GotFocus(object sender, EventArgs e)
        {
            //TopMost взводится только один раз, потом просто сбрасывается, чтобы при попадании фокуса в окошко BalloonTip показывалось поверх текущего окна
            this.TopMost = false;
        }
    }
}
