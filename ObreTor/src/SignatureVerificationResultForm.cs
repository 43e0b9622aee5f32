/*
 * Shows the results of checking one or more data signatures as a tree, one top node per signer
 * with countersigners nested below, and lets the user open comments, graphic signatures and
 * certificates, extract the signed content, or pick a signer in selection mode. The caller builds
 * the form, subscribes the five events, may call SetWindowTitle, then calls FillSignatureTree
 * before showing it. FillSignatureTree asks CanDoShowSign and CanDoShowCert2 which menus to offer
 * and walks the signature dictionaries through AddSignatureNodes. That walk records the extraction
 * Uri and whether any check failed, and the button handlers later read that state. Certificate
 * display, signature display and extraction run in the caller's event handlers.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using CARMACommonPack;

namespace ObreTor
{
    /// <summary>
    /// Представляет пользовательский интерфейс для вывода проверки подписи(ей) данных
    /// а так же позволяет извлекать подписанные данные и отображать сертификаты подписантов
    /// </summary>
    public class SignatureVerificationResultForm : Form
    {
        /// <summary>
        /// Starts true for each new instance, so the TopMost step in the constructor runs once for
        /// every form created.
        /// </summary>
        private bool bIsFirstInit = true;
        /// <summary>
        /// Set by AddSignatureNodes when any signer or countersigner result lacks "DONE", and never
        /// reset afterwards.
        /// </summary>
        private bool bSignatureWasNotVerified = false;
        /// <summary>
        /// Set by SetWindowTitle; when true, closeButton confirms a signer choice instead of just
        /// closing.
        /// </summary>
        private bool bIsSignatureSelectionDialog = false;
        /// <summary>
        /// Stays -1 unless a signature was chosen in selection mode.
        /// </summary>
        public int iSelectedSignatureIndex = -1;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TreeView signatureParametersTree;
        private System.Windows.Forms.Button closeButton;
        private System.Windows.Forms.Button extractFileButton;
        
        /// <summary>
        /// InitializeComponent must run first because it creates extractFileButton. A detached
        /// signature disables extraction from the start; FillSignatureTree can disable it later,
        /// but nothing enables it again.
        /// </summary>
        public SignatureVerificationResultForm(bool bAttachedSignature)
        {
            InitializeComponent();
            if (!bAttachedSignature)
                extractFileButton.Enabled = false;
            // TopMost brings the dialog in front when it opens, and the GotFocus handler turns it
            // off again.
            if (bIsFirstInit)
            {
                this.TopMost = true;
                bIsFirstInit = false;
            }
            
        }

        /// <summary>
        /// Node kinds are told apart by substrings of their labels, so these texts must stay in
        /// step with the labels AddSignatureNodes writes.
        /// </summary>
        private void signatureParametersTree_NodeMouseDoubleClick(
            object sender,TreeNodeMouseClickEventArgs e)
        {
            if (e.Node.Text.IndexOf("Просмотреть комментарий к подписи") != -1)
            {
                // Comment nodes carry the comment text as a string in Tag, while image nodes carry
                // the picture bytes as a byte array.
                string strComment = (string)e.Node.Tag;
                CommentViewForm cmntForm = new CommentViewForm();
                cmntForm.AddTextToForm(strComment, false);
                cmntForm.ShowDialog(this);
            }
            if (e.Node.Text.IndexOf("Просмотреть графическую подпись") != -1)
            {
                GraphSignForm imageViewForm = new GraphSignForm();
                imageViewForm.pictureBox1.SizeMode = PictureBoxSizeMode.AutoSize;

                // GetTempFileName creates an empty file, so OpenOrCreate plus the write leaves
                // exactly the picture bytes in it.
                string tempImagePath = System.IO.Path.GetTempFileName();
                FileStream fs = new FileStream(tempImagePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                using (BinaryWriter bw = new BinaryWriter(fs))
                {
                    bw.Write((byte[])e.Node.Tag);
                }
                // The stream must be closed before the Bitmap opens the same file.
                if (fs != null)
                    fs.Dispose();
                Bitmap bmp = new Bitmap(tempImagePath);
                // The dialog takes the picture's size, and with AutoSize the picture box then fits
                // the image itself.
                imageViewForm.Size = bmp.Size;
                imageViewForm.pictureBox1.Size = imageViewForm.Size;
                imageViewForm.pictureBox1.Image = bmp;
                imageViewForm.ShowDialog(this);
                // The Bitmap keeps the file locked until it is disposed, so it has to be disposed
                // before the temp file can be deleted.
                if (bmp != null)
                    bmp.Dispose();
                if (System.IO.File.Exists(tempImagePath))
                    System.IO.File.Delete(tempImagePath);
                
            }
        }

        /// <summary>
        /// The parameter has the same name as the field, so the field is set through this; the
        /// button text changes only when selection mode is switched on.
        /// </summary>
        public void SetWindowTitle(string strNewTitle, bool bIsSignatureSelectionDialog)
        {
            this.Text = strNewTitle;
            this.bIsSignatureSelectionDialog = bIsSignatureSelectionDialog;
            if (bIsSignatureSelectionDialog == true)
            {
                closeButton.Text = "Готово";
            }
        }
            

        /// <summary>
        /// Raised with the Uri recorded during FillSignatureTree; the subscriber does the actual
        /// extraction.
        /// </summary>
        public delegate void FileExtractionEventHandler(string strUri);
        public event FileExtractionEventHandler ExtractFileFromSignature;

        /// <summary>
        /// Queried once per FillSignatureTree; a false result means the tree gets no "show
        /// signature" menu.
        /// </summary>
        public delegate bool CanDoShowSignEventHandler();
        public event CanDoShowSignEventHandler CanDoShowSign;

        public delegate void ShowSignEventHandler();
        public event ShowSignEventHandler ShowSign;

        /// <summary>
        /// Queried once per FillSignatureTree; a false result means certificate nodes get no menu.
        /// </summary>
        public delegate bool CanDoShowCert2EventHandler();
        public event CanDoShowCert2EventHandler CanDoShowCert2;

        /// <summary>
        /// Receives the serial number joined directly to the issuer text, as built in
        /// AddSignatureNodes.
        /// </summary>
        public delegate void ShowCert2EventHandler(string strCertId);
        public event ShowCert2EventHandler ShowCert2;

        private void ShowCertMenuItem_Click(object sender, EventArgs e)
        {
            // The certificate id travels in the menu item's Tag.
            string certId = (sender as MenuItem).Tag as string;
            // Reached only from menus created while bCanShowCert was true.
            this.ShowCert2(certId);
        }

        /// <summary>
        /// Both flags are overwritten by FillSignatureTree before any node is built.
        /// </summary>
        private bool bCanShowSign = true;
        private bool bCanShowCert = true;

        private void ShowSign_Click(object sender, EventArgs e)
        {
            this.ShowSign();
        }




        /// <summary>
        /// Takes the first non-empty Uri met in the depth-first walk, which is signer 1's Uri when
        /// that one is set. Later signers do not replace it.
        /// </summary>
        private string strMainSignatureUri = "";

        /// <summary>
        /// Fills the tree from GetSignInfo's dictionary {SignInfoCount, SignInfo1…N}: one top node
        /// per signer in signer order (its index is the one CoSign takes), with the verification
        /// result, the signer's certificate, the time, the comment and the graphic signature;
        /// countersigners go below their signer.
        /// </summary>
        public void FillSignatureTree(object signInfoList)
        {
            // Both events are invoked directly, so each must have a subscriber before this call.
            this.bCanShowSign = this.CanDoShowSign();
            this.bCanShowCert = this.CanDoShowCert2();
            if (this.bCanShowSign)
            {
                this.signatureParametersTree.ContextMenu = new ContextMenu();
                this.signatureParametersTree.ContextMenu.MenuItems.Add("Показать подпись", new EventHandler(this.ShowSign_Click));
            }
            // Top-level nodes use the "Подпись " prefix; AddSignatureNodes switches to the
            // countersignature prefix when it recurses.
            AddSignatureNodes(this.signatureParametersTree.Nodes, signInfoList, "Подпись ");
            // Content whose signature was not verified is not offered for extraction.
            if (this.bSignatureWasNotVerified)
                extractFileButton.Enabled = false;
            // Expanding happens once, after all levels exist, so nested countersigners are visible
            // too.
            this.signatureParametersTree.ExpandAll();
        }

        private void AddSignatureNodes(TreeNodeCollection nodes, object signInfoList, string strTitle)
        {
            // Entries are numbered from 1 to SignInfoCount, and a count of 0 adds nothing. At the
            // top level, entry i becomes root node i−1, which is the index closeButton_Click
            // reports.
            Scripting.IDictionary list = (Scripting.IDictionary)signInfoList;
            for (int i = 1; i <= Convert.ToInt32(list["SignInfoCount"]); i++)
            {
                Scripting.IDictionary sign = (Scripting.IDictionary)list["SignInfo" + i];
                Scripting.IDictionary cert = (Scripting.IDictionary)sign["SignCert"];
                Scripting.IDictionary result = (Scripting.IDictionary)sign["VerifyResultEx"];
                // "DONE Valid", "DONE Invalid …" or "ERROR …" when the signature could not be checked.
                string strVerifyResult = Convert.ToString(sign["VerifyResult"]);
                // The test is case-sensitive and applies at every nesting level, so one failing
                // countersigner disables extraction.
                if (strVerifyResult.IndexOf("DONE") == -1)
                    this.bSignatureWasNotVerified = true;
                if (this.strMainSignatureUri == "")
                    this.strMainSignatureUri = Convert.ToString(sign["Uri"]);

                // The comma appended to Description gives GetSubStr a separator even when CN is
                // the last field: "C=RU, CN=Test" becomes "C=RU, CN=Test," and the node reads
                // "Подпись 1: Test".
                TreeNode signNode = nodes.Add(strTitle + i + ": " + GetSubStr(cert["Description"] + ",", "CN=", ","));
                signNode.ToolTipText = strVerifyResult;
                signNode.Nodes.Add("Результат проверки подписи: " + result["SignatureVerifyResultString"]);
                signNode.Nodes.Add("Результат проверки сертификата: " + result["CertificateVerifyResultString"]);
                TreeNode certNode = signNode.Nodes.Add("Сертификат подписанта: " + cert["Description"]);
                certNode.Nodes.Add("Издатель: " + cert["Issuer"]);
                certNode.Nodes.Add("Серийный номер: " + cert["Serial"]);
                certNode.Nodes.Add("Действителен с " + cert["ValidFrom"] + " по " + cert["ValidTo"]);
                if (this.bCanShowCert)
                {
                    certNode.ContextMenu = new ContextMenu();
                    certNode.ContextMenu.MenuItems.Add("Показать сертификат", new EventHandler(this.ShowCertMenuItem_Click)).Tag = Convert.ToString(cert["Serial"]) + cert["Issuer"];   // CertID = Serial + Issuer
                }
                signNode.Nodes.Add("Время подписи: " + sign["SignTime"]);
                // An empty or absent comment gives no comment node, so double-clicking has nothing
                // to open.
                if (Convert.ToString(sign["Comment"]) != "")
                    signNode.Nodes.Add("Просмотреть комментарий к подписи (двойной щелчок)").Tag = Convert.ToString(sign["Comment"]);
                Scripting.IDictionary extensions = sign["Extensions"] as Scripting.IDictionary;
                // A missing or non-dictionary Extensions value makes extensions null, and the loop
                // is skipped.
                for (int j = 1; (extensions != null) && (j <= Convert.ToInt32(extensions["Count"])); j++)
                {
                    // The Tag stores the value as it is when it is already a byte array; otherwise
                    // it is read as Base64 text and decoded, which is the form the double-click
                    // handler casts back.
                    Scripting.IDictionary extension = (Scripting.IDictionary)extensions["Extension" + j];
                    // The graphic signature extension (1.2.840.113549.1.7.1) carries the picture.
                    if (Convert.ToString(extension["ExtensionOID"]) == "1.2.840.113549.1.7.1")
                        signNode.Nodes.Add("Просмотреть графическую подпись (двойной щелчок)").Tag = extension["ExtensionInterpretedData"] as byte[] ?? Convert.FromBase64String(Convert.ToString(extension["ExtensionInterpretedData"]));
                }
                // Recursion goes as deep as the CoSigners nesting, and each level adds its nodes
                // under its own signer.
                if (sign["CoSigners"] != null)
                    AddSignatureNodes(signNode.Nodes, sign["CoSigners"], "Заверяющая подпись ");
            }
        }



        /// <summary>
        /// Outside selection mode this only closes the form. In selection mode, closing needs a
        /// selected node.
        /// </summary>
        private void closeButton_Click(object sender, EventArgs e)
        {
            if (bIsSignatureSelectionDialog == true)
            {
                if (signatureParametersTree.SelectedNode != null)
                {
                    TreeNode selectedNode = signatureParametersTree.SelectedNode;
                    // Walk up to the root node, so that a click on any detail line picks the
                    // signature it belongs to; the index counts only top-level nodes.
                    while (true)
                    {
                        if (selectedNode.Level == 0)
                            break;
                        selectedNode = selectedNode.Parent;
                    }
                    // Index is zero-based among the root nodes, so picking any line under "Подпись
                    // 2" gives 1.
                    this.iSelectedSignatureIndex = selectedNode.Index;
                }
                else
                {
                    // Returning here keeps the dialog open, so iSelectedSignatureIndex stays -1
                    // until a node is chosen.
                    MessageBoxEx.Show("Не выбрана подпись, для которой будет создана заверяющая. Для продолжения выберите, пожалуйста, подпись из представленного списка!", "Ошибка создания соподписи");
                    return;
                }
                this.Close();
            }
            else
            {
                this.Close();
            }
        }

        private void extractFileButton_Click(object sender, EventArgs e)
        {
            // Passes "" when FillSignatureTree found no Uri or was never called.
            this.ExtractFileFromSignature(this.strMainSignatureUri);
        }

        /// <summary>
        /// Returns the text between the first occurrence of token and the next separator after it,
        /// with double quotes trimmed, or "" when token is absent. For data "a=\"x\";b=1;" and
        /// token "a=", the result is x.
        /// </summary>
        private string GetSubStr(string data, string token, string separator = @";")
        {
            // The separator search starts at the token, not after it. With data "CN=A,O=B," and
            // token "CN=", the text runs from index 3 to the comma at 4, giving "A".
            string result = "";
            if (data.IndexOf(token) != -1)
                result = data.Substring(data.IndexOf(token) + token.Length,
                            data.IndexOf(separator, data.IndexOf(token)) - data.IndexOf(token) - token.Length).Trim(new char[] { '"' });
            return result;
        }

        private void SignatureVerificationResultForm_GotFocus(object sender, EventArgs e)
        {
            // Clears the TopMost set in the constructor once the form has focus, so it stops
            // staying above other windows.
            this.TopMost = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the fixed 600×465 dialog with the tree, the two buttons and an empty label, and
        /// wires the handlers used above.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.Label label1;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SignatureVerificationResultForm));
            this.signatureParametersTree = new System.Windows.Forms.TreeView();
            this.closeButton = new System.Windows.Forms.Button();
            this.extractFileButton = new System.Windows.Forms.Button();
            label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            this.GotFocus += new System.EventHandler(this.SignatureVerificationResultForm_GotFocus);
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(12, 9);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(0, 13);
            label1.TabIndex = 1;
            // 
            // signatureParametersTree
            // 
            this.signatureParametersTree.Location = new System.Drawing.Point(12, 12);
            this.signatureParametersTree.Name = "signatureParametersTree";
            this.signatureParametersTree.ShowNodeToolTips = true;
            this.signatureParametersTree.Size = new System.Drawing.Size(570, 385);
            this.signatureParametersTree.TabIndex = 0;
            this.signatureParametersTree.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.signatureParametersTree_NodeMouseDoubleClick);
            // 
            // closeButton
            // 
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeButton.Location = new System.Drawing.Point(12, 403);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(159, 22);
            this.closeButton.TabIndex = 2;
            this.closeButton.Text = "Закрыть";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // extractFileButton
            // 
            this.extractFileButton.Location = new System.Drawing.Point(423, 403);
            this.extractFileButton.Name = "extractFileButton";
            this.extractFileButton.Size = new System.Drawing.Size(159, 22);
            this.extractFileButton.TabIndex = 3;
            this.extractFileButton.Text = "Извлечь файл";
            this.extractFileButton.UseVisualStyleBackColor = true;
            this.extractFileButton.Click += new System.EventHandler(this.extractFileButton_Click);
            // 
            // SignatureVerificationResultForm
            // 
            this.AcceptButton = this.extractFileButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.closeButton;
            // No dialog result on the button (setting CancelButton may give it Cancel): closeButton_Click closes the
            // form itself, and keeps it open while no signature is chosen in selection mode.
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.ClientSize = new System.Drawing.Size(594, 437);
            this.Controls.Add(this.extractFileButton);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(label1);
            this.Controls.Add(this.signatureParametersTree);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(600, 465);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(600, 465);
            this.Name = "SignatureVerificationResultForm";
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Результат проверки подписи";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
