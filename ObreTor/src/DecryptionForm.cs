/*
 * Runs a two-page WinForms wizard that decrypts an encrypted container file with the EOS PKI and
 * crypto COM objects, and also offers DecryptDCL, a direct path that skips the wizard. The
 * constructor stores the source and result file names. InitializeMaster must then run: it
 * initialises both COM objects, fills the profile lists, and either shows the form or, in silent
 * mode with a chosen profile, decrypts at once through button17_Click. Page one lists the
 * container's recipients as certificates; page two takes the result folder, file name and
 * container extension, and moving between pages goes through checks that can send the user back.
 * Decryption copies the container to the result path and decrypts that copy, while
 * currentProfileConfig, strResultFileName and the b-flags carry state between the handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace ObreTor
{
	public partial class DecryptionForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TabControl DecryptionMaster;
		private System.Windows.Forms.TabPage DecryptionMasterPage2;
		private System.Windows.Forms.Button button16;
		private System.Windows.Forms.Button button17;
		private System.Windows.Forms.Button browseResultFolderButton;
		private System.Windows.Forms.TextBox decFileFolder;
		private System.Windows.Forms.TextBox decFileName;
		private System.Windows.Forms.TextBox decFileMask;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.TabPage DecryptionMasterPage1;
		private System.Windows.Forms.TextBox selectedCertIdTextBox;
		private System.Windows.Forms.Button button4;
		private System.Windows.Forms.TreeView certificatesTree;
		private System.Windows.Forms.CheckBox saveNewProfileCheckBox;
		private Button SettingsButton;
        private Button refreshDecryptButton;
        private GroupBox groupBox1;
        private ComboBox profileListComboBox;
        private GroupBox groupBox2;
        private ComboBox profileListComboBox1;
        private Button browseResultFile;
        private Button SettingsButton1;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
		/// <summary>
		/// Makes TopMost get set only the first time the form is brought up, whichever of the
		/// InitializeMaster branches does it; DecryptionForm_GotFocus clears it again.
		/// </summary>
		bool bIsFirstInit = true;
		/// <summary>
		/// PKI object, initialised in InitializeMaster or GetRecipients; it backs the certificate
		/// stores, certificate info and certificate display.
		/// </summary>
		private EOSPKILib.PKIClass EosPKI = new EOSPKILib.PKIClass();
		/// <summary>
		/// Crypto object that lists recipients and decrypts; Init2 must succeed on it before
		/// Decrypt2 or GetRecepientsList is called.
		/// </summary>
		private EOSCrypto.Crypto2 EosCrypto = new EOSCrypto.Crypto2Class();
		/// <summary>
		/// Full path of the encrypted container. Several handlers cut it at its last backslash to
		/// get its folder or name.
		/// </summary>
		private string strFileName = "";
		/// <summary>
		/// Result path. An empty value means the wizard lets the user choose it. Once decryption
		/// succeeds, it holds the decrypted file's path for the caller.
		/// </summary>
		public string strResultFileName = "";
		/// <summary>
		/// Cleared when the result folder is fixed (source folder mode, a given result name, or
		/// silent mode), so FileNameSelectionPageLeft then keeps the profile's stored folder
		/// unchanged.
		/// </summary>
		bool bSaveFolderToProfile = true;
		/// <summary>
		/// Set when a level-0 certificate node is picked. It is passed by ref to
		/// CertSelectionPageLeft when page one is left, and reset whenever the tree is refilled or
		/// the move back to page one is forced.
		/// </summary>
		bool bCertificateWasSelected = false;
		/// <summary>
		/// Set once the user agrees to change mask or folder on page two. button17_Click then
		/// offers to write the profile.
		/// </summary>
		bool bProfileWasChanged = false;
		/// <summary>
		/// Profile being edited. InitializeMaster creates it, and ReadProfileFromBase replaces its
		/// contents on each profile change.
		/// </summary>
		ProfileConfiguration currentProfileConfig = null;
		PKITreeHandler DecryptionMasterTreeHandler = null;
		/// <summary>
		/// While true, the decrypt path skips page checks and success messages. It is set to false
		/// before each ShowDialog, so the form then behaves interactively.
		/// </summary>
		bool bSilentMode = false;
		/// <summary>
		/// Set by every failure path in button17_Click so that silent InitializeMaster shows the
		/// wizard on page two afterwards.
		/// </summary>
		bool bShowDialogOnError = false;
		/// <summary>
		/// Store addresses from the application configuration; SettingsButton_Click replaces them.
		/// SetCurrentStore receives them by ref.
		/// </summary>
		List<String> userStoreAddress = null;
		/// <summary>
		/// One of ApplicationConfiguration.ResultFolderModes as an int. UseSrcFileFolder pins the
		/// result folder to the container's folder.
		/// </summary>
		int resultFolderMode = 0;
		bool bThrowOuterExceptions = false;
		/// <summary>
		/// Kept so that SettingsButton_Click can call InitializeMaster again with the same choice.
		/// </summary>
		bool bIgnoreContainerExtension = false;

		/// <summary>
		/// Only stores arguments and reads store addresses. COM initialisation and the profile load
		/// wait for InitializeMaster or DecryptDCL.
		/// </summary>
		public DecryptionForm(string strFileName, string strResultFileName, bool bThrowOuterExceptions)
		{
            ApplicationConfiguration appConfig = new ApplicationConfiguration();
			
            InitializeComponent();
            this.strFileName = strFileName;
            this.userStoreAddress = appConfig.UserStoreAddressList;
            this.strResultFileName = strResultFileName;
			this.bThrowOuterExceptions = bThrowOuterExceptions;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// components is only non-null when the designer added non-control components; controls
			// are disposed by base.Dispose.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Windows.Forms.Label label4;
			System.Windows.Forms.Label label6;
			System.Windows.Forms.Label label2;
			System.Windows.Forms.Label label1;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DecryptionForm));
			this.DecryptionMaster = new System.Windows.Forms.TabControl();
			this.DecryptionMasterPage1 = new System.Windows.Forms.TabPage();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.profileListComboBox = new System.Windows.Forms.ComboBox();
			this.refreshDecryptButton = new System.Windows.Forms.Button();
			this.SettingsButton = new System.Windows.Forms.Button();
			this.selectedCertIdTextBox = new System.Windows.Forms.TextBox();
			this.button4 = new System.Windows.Forms.Button();
			this.certificatesTree = new System.Windows.Forms.TreeView();
			this.DecryptionMasterPage2 = new System.Windows.Forms.TabPage();
			this.browseResultFile = new System.Windows.Forms.Button();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.profileListComboBox1 = new System.Windows.Forms.ComboBox();
			this.saveNewProfileCheckBox = new System.Windows.Forms.CheckBox();
			this.button16 = new System.Windows.Forms.Button();
			this.button17 = new System.Windows.Forms.Button();
			this.browseResultFolderButton = new System.Windows.Forms.Button();
			this.decFileFolder = new System.Windows.Forms.TextBox();
			this.decFileName = new System.Windows.Forms.TextBox();
			this.decFileMask = new System.Windows.Forms.TextBox();
			this.label12 = new System.Windows.Forms.Label();
			this.label13 = new System.Windows.Forms.Label();
			this.label14 = new System.Windows.Forms.Label();
			this.SettingsButton1 = new System.Windows.Forms.Button();
			label4 = new System.Windows.Forms.Label();
			label6 = new System.Windows.Forms.Label();
			label2 = new System.Windows.Forms.Label();
			label1 = new System.Windows.Forms.Label();
			this.DecryptionMaster.SuspendLayout();
			this.DecryptionMasterPage1.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.DecryptionMasterPage2.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			this.GotFocus += new System.EventHandler(this.DecryptionForm_GotFocus);
			// 
			// label4
			// 
			resources.ApplyResources(label4, "label4");
			label4.Name = "label4";
			// 
			// label6
			// 
			resources.ApplyResources(label6, "label6");
			label6.Name = "label6";
			// 
			// label2
			// 
			resources.ApplyResources(label2, "label2");
			label2.Name = "label2";
			// 
			// label1
			// 
			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";
			// 
			// DecryptionMaster
			// 
			resources.ApplyResources(this.DecryptionMaster, "DecryptionMaster");
			this.DecryptionMaster.Controls.Add(this.DecryptionMasterPage1);
			this.DecryptionMaster.Controls.Add(this.DecryptionMasterPage2);
			this.DecryptionMaster.Name = "DecryptionMaster";
			this.DecryptionMaster.SelectedIndex = 0;
			this.DecryptionMaster.Selected += new System.Windows.Forms.TabControlEventHandler(this.DecryptionMaster_Selected);
			// 
			// DecryptionMasterPage1
			// 
			this.DecryptionMasterPage1.Controls.Add(this.groupBox1);
			this.DecryptionMasterPage1.Controls.Add(this.refreshDecryptButton);
			this.DecryptionMasterPage1.Controls.Add(this.SettingsButton);
			this.DecryptionMasterPage1.Controls.Add(label4);
			this.DecryptionMasterPage1.Controls.Add(this.selectedCertIdTextBox);
			this.DecryptionMasterPage1.Controls.Add(this.button4);
			this.DecryptionMasterPage1.Controls.Add(label6);
			this.DecryptionMasterPage1.Controls.Add(this.certificatesTree);
			resources.ApplyResources(this.DecryptionMasterPage1, "DecryptionMasterPage1");
			this.DecryptionMasterPage1.Name = "DecryptionMasterPage1";
			this.DecryptionMasterPage1.UseVisualStyleBackColor = true;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(label2);
			this.groupBox1.Controls.Add(this.profileListComboBox);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// profileListComboBox
			// 
			this.profileListComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.profileListComboBox.FormattingEnabled = true;
			this.profileListComboBox.Items.AddRange(new object[] {
			resources.GetString("profileListComboBox.Items")});
			resources.ApplyResources(this.profileListComboBox, "profileListComboBox");
			this.profileListComboBox.Name = "profileListComboBox";
			this.profileListComboBox.SelectedIndexChanged += new System.EventHandler(this.profileListComboBox_SelectedIndexChanged);
			// 
			// refreshDecryptButton
			// 
			resources.ApplyResources(this.refreshDecryptButton, "refreshDecryptButton");
			this.refreshDecryptButton.Name = "refreshDecryptButton";
			this.refreshDecryptButton.UseVisualStyleBackColor = true;
			this.refreshDecryptButton.Click += new System.EventHandler(this.refreshDecryptButton_Click);
			// 
			// SettingsButton
			// 
			resources.ApplyResources(this.SettingsButton, "SettingsButton");
			this.SettingsButton.Name = "SettingsButton";
			this.SettingsButton.UseVisualStyleBackColor = true;
			this.SettingsButton.Click += new System.EventHandler(this.SettingsButton_Click);
			// 
			// selectedCertIdTextBox
			// 
			resources.ApplyResources(this.selectedCertIdTextBox, "selectedCertIdTextBox");
			this.selectedCertIdTextBox.Name = "selectedCertIdTextBox";
			this.selectedCertIdTextBox.ReadOnly = true;
			this.selectedCertIdTextBox.TabStop = false;
			// 
			// button4
			// 
			resources.ApplyResources(this.button4, "button4");
			this.button4.Name = "button4";
			this.button4.UseVisualStyleBackColor = true;
			this.button4.Click += new System.EventHandler(this.button4_Click_1);
			// 
			// certificatesTree
			// 
			resources.ApplyResources(this.certificatesTree, "certificatesTree");
			this.certificatesTree.Name = "certificatesTree";
			this.certificatesTree.ShowNodeToolTips = true;
			this.certificatesTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.certificatesTree_AfterSelect);
			// 
			// DecryptionMasterPage2
			// 
			this.DecryptionMasterPage2.Controls.Add(this.SettingsButton1);
			this.DecryptionMasterPage2.Controls.Add(this.browseResultFile);
			this.DecryptionMasterPage2.Controls.Add(this.groupBox2);
			this.DecryptionMasterPage2.Controls.Add(this.saveNewProfileCheckBox);
			this.DecryptionMasterPage2.Controls.Add(this.button16);
			this.DecryptionMasterPage2.Controls.Add(this.button17);
			this.DecryptionMasterPage2.Controls.Add(this.browseResultFolderButton);
			this.DecryptionMasterPage2.Controls.Add(this.decFileFolder);
			this.DecryptionMasterPage2.Controls.Add(this.decFileName);
			this.DecryptionMasterPage2.Controls.Add(this.decFileMask);
			this.DecryptionMasterPage2.Controls.Add(this.label12);
			this.DecryptionMasterPage2.Controls.Add(this.label13);
			this.DecryptionMasterPage2.Controls.Add(this.label14);
			resources.ApplyResources(this.DecryptionMasterPage2, "DecryptionMasterPage2");
			this.DecryptionMasterPage2.Name = "DecryptionMasterPage2";
			this.DecryptionMasterPage2.UseVisualStyleBackColor = true;
			// 
			// browseResultFile
			// 
			resources.ApplyResources(this.browseResultFile, "browseResultFile");
			this.browseResultFile.Name = "browseResultFile";
			this.browseResultFile.UseVisualStyleBackColor = true;
			this.browseResultFile.Click += new System.EventHandler(this.browseResultFile_Click);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(label1);
			this.groupBox2.Controls.Add(this.profileListComboBox1);
			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			// 
			// profileListComboBox1
			// 
			this.profileListComboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.profileListComboBox1.FormattingEnabled = true;
			this.profileListComboBox1.Items.AddRange(new object[] {
			resources.GetString("profileListComboBox1.Items")});
			resources.ApplyResources(this.profileListComboBox1, "profileListComboBox1");
			this.profileListComboBox1.Name = "profileListComboBox1";
			this.profileListComboBox1.SelectedIndexChanged += new System.EventHandler(this.profileListComboBox1_SelectedIndexChanged);
			// 
			// saveNewProfileCheckBox
			// 
			resources.ApplyResources(this.saveNewProfileCheckBox, "saveNewProfileCheckBox");
			this.saveNewProfileCheckBox.Name = "saveNewProfileCheckBox";
			this.saveNewProfileCheckBox.UseVisualStyleBackColor = true;
			// 
			// button16
			// 
			resources.ApplyResources(this.button16, "button16");
			this.button16.Name = "button16";
			this.button16.UseVisualStyleBackColor = true;
			this.button16.Click += new System.EventHandler(this.button16_Click);
			// 
			// button17
			// 
			resources.ApplyResources(this.button17, "button17");
			this.button17.Name = "button17";
			this.button17.UseVisualStyleBackColor = true;
			this.button17.Click += new System.EventHandler(this.button17_Click);
			// 
			// browseResultFolderButton
			// 
			resources.ApplyResources(this.browseResultFolderButton, "browseResultFolderButton");
			this.browseResultFolderButton.Name = "browseResultFolderButton";
			this.browseResultFolderButton.UseVisualStyleBackColor = true;
			this.browseResultFolderButton.Click += new System.EventHandler(this.browseResultFolderButton_Click);
			// 
			// decFileFolder
			// 
			resources.ApplyResources(this.decFileFolder, "decFileFolder");
			this.decFileFolder.Name = "decFileFolder";
			this.decFileFolder.Click += new System.EventHandler(this.decFileFolder_Click);
			// 
			// decFileName
			// 
			resources.ApplyResources(this.decFileName, "decFileName");
			this.decFileName.Name = "decFileName";
			// 
			// decFileMask
			// 
			resources.ApplyResources(this.decFileMask, "decFileMask");
			this.decFileMask.Name = "decFileMask";
			this.decFileMask.TextChanged += new System.EventHandler(this.decFileMask_TextChanged);
			// 
			// label12
			// 
			resources.ApplyResources(this.label12, "label12");
			this.label12.Name = "label12";
			// 
			// label13
			// 
			resources.ApplyResources(this.label13, "label13");
			this.label13.Name = "label13";
			// 
			// label14
			// 
			resources.ApplyResources(this.label14, "label14");
			this.label14.Name = "label14";
			// 
			// SettingsButton1
			// 
			resources.ApplyResources(this.SettingsButton1, "SettingsButton1");
			this.SettingsButton1.Name = "SettingsButton1";
			this.SettingsButton1.UseVisualStyleBackColor = true;
			this.SettingsButton1.Click += new System.EventHandler(this.SettingsButton_Click);
			// 
			// DecryptionForm
			// 
			this.AcceptButton = this.button4;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.DecryptionMaster);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DecryptionForm";
			this.ShowIcon = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.DecryptionMaster.ResumeLayout(false);
			this.DecryptionMasterPage1.ResumeLayout(false);
			this.DecryptionMasterPage1.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.DecryptionMasterPage2.ResumeLayout(false);
			this.DecryptionMasterPage2.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion

		private void DecryptionForm_GotFocus(object sender, System.EventArgs e)
		{
			// InitializeMaster raises the form above others when first shown. Once it has focus,
			// the flag is dropped so it does not stay over other windows.
			TopMost = false;
		}

        /// <summary>
        /// Decrypts without the wizard. The result goes to a copy of the container named after
        /// strResultFileName, which the user's default application then opens. Errors are shown in
        /// message boxes and end the method; only a failed Init2 can be rethrown.
        /// </summary>
        public void DecryptDCL()
        {
            ApplicationConfiguration appConfig = new ApplicationConfiguration();
            try
            {
                // Init2 must run before GetRecipients, which calls GetRecepientsList on this
                // object.
                EosCrypto.Init2(appConfig.CryptoInitString);
            }
            catch (System.Runtime.InteropServices.COMException err)
            {
                MessageBoxEx.Show("Не удалось инициализировать EosPKI! Сообщение об ошибке: " + err.Message, "Ошибка инициализации компонент");
                Close();
                if (bThrowOuterExceptions) throw err;
                return;
            }
            bool bResultFileIsNew = false;
            try
            {
                // With bShowErrors false, failures in reading recipients are thrown into the catch
                // below and shown there. The list holds only recipients with a key, or the first
                // recipient if none has one.
                List<String> recipients = GetRecipients(strFileName, appConfig, true, false);
                string certId = "";
                // If there are several candidates, the user picks one, and cancelling becomes an
                // error handled below. An empty list makes recipients[0] throw, which the same
                // catch reports.
                if (recipients.Count > 1)
                {
                    ChooseRecipientForm choose = new ChooseRecipientForm();
                    choose.recipients = recipients;
                    if(choose.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        certId = choose.selectedCertId;
                    else
                        throw new Exception("Операция отменена пользователем");
                }
                else
                    certId = recipients[0];
                string strTempResultFileName = strResultFileName;
                string folder = Path.GetDirectoryName(strResultFileName);
                string name = Path.GetFileNameWithoutExtension(strResultFileName);
                string ext = Path.GetExtension(strResultFileName);
                // Picks a free name by appending a counter before the extension. For example, if
                // "C:\out\a.doc" and "C:\out\a(1).doc" exist, index goes 1 then 2 and the result
                // is "C:\out\a(2).doc".
                int index = 1;
                while (File.Exists(strTempResultFileName))
                {
                    strTempResultFileName = Path.Combine(folder, string.Format("{0}({1}){2}", name, index, ext));
                    index++;
                }
                strResultFileName = strTempResultFileName;
                bResultFileIsNew = true;
                // The copy, not the container, is what Decrypt2 receives, so the container stays
                // untouched. A read-only source would make the copy read-only too, which the next
                // lines clear.
                File.Copy(strFileName, strResultFileName);
                FileAttributes attr = File.GetAttributes(strResultFileName);
                if ((attr & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    attr &= ~(FileAttributes.ReadOnly);
                    File.SetAttributes(strResultFileName, attr);
                }
                // Decrypt2 gets only the copy's path and the chosen certificate, so the decrypted
                // data ends up in that copy.
                EosCrypto.Decrypt2(strResultFileName, certId);
            }
            catch (System.Exception err)
            {
                string errMessage = err.Message;
                // This one COM error code is reported as a missing decryption key for the file;
                // any other exception gets the generic message with its text.
                if (err is System.Runtime.InteropServices.COMException && (err as System.Runtime.InteropServices.COMException).ErrorCode == -2134360144)
                {
                    errMessage = string.Format("Отсутствует ключ для расшифрования файла {0}.", strFileName);
                    MessageBoxEx.Show(errMessage, "Ошибка расшифрования", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    MessageBoxEx.Show(string.Format("Не удалось расшифровать зашифрованный контейнер {0} с указанными параметрами!\r\nСообщение об ошибке: {1}", strFileName, errMessage), "Ошибка расшифрования", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                // An IOException, or a failure before the free name was picked, leaves the file at
                // strResultFileName in place; any other failure deletes it, and errors from that
                // delete are ignored.
                if (!(err is System.IO.IOException) && bResultFileIsNew)
                {
                    try
                    {
                        System.IO.File.Delete(strResultFileName);
                    }
                    catch
                    { }

                }
                // No file is opened after a failure, and the load indicator thread is not stopped
                // on this path.
                return;
            }
            // Stops the separate loading indicator before any window of ours appears.
            LoadFormHandler.StopThread();
            ProcessStartInfo procInfo = new ProcessStartInfo(strResultFileName);
            procInfo.WorkingDirectory = Path.GetDirectoryName(strResultFileName);
            procInfo.UseShellExecute = true;
            Process process = new Process();
            process.StartInfo = procInfo;
            // EnableRaisingEvents is set so that exit of the started process can be observed.
            process.EnableRaisingEvents = true;
            try
            {
                process.Start();
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // Mono's shell execute finds xdg-open for a document but never runs it (it keeps
                // the failure of running the document itself), so the opener is started by name.
                procInfo.FileName = "xdg-open";
                procInfo.Arguments = "\"" + strResultFileName + "\"";
                procInfo.UseShellExecute = false;
                process.Start();
            }
            try
            {
                // Errors while waiting, including a process with no handle, are swallowed so that
                // the delete question is still asked.
                Thread.Sleep(500);
                process.WaitForExit();
                Thread.Sleep(500);
            }
            catch
            {
            }
            // If the user answers Yes, the decrypted copy is removed. If deleting fails, the error
            // is shown and the file remains.
            if(MessageBox.Show(null, string.Format("Удалить расшифрованный файл {0}?", strResultFileName), "КАРМА", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
            {
                try
                {
                    File.Delete(strResultFileName);
                }
                catch (System.Exception err)
                {
                    MessageBoxEx.Show("Не удалось удалить расшифрованный файл!\r\nСообщение об ошибке: " + err.Message, "Ошибка удаления файла");
                    return;
                }
            }
        }

        /// <summary>
        /// Sets up the form for one container and returns false if it cannot proceed: no file, no
        /// profile folder, a failed initialisation, or a refused extension. It can run again from
        /// SettingsButton_Click, so lists and menus are only added when absent. In silent mode it
        /// may already decrypt, or show the form modally, before returning.
        /// </summary>
        public bool InitializeMaster(string strSelectedProfileName, bool bSilentMode, int resultFolderMode, bool bIgnoreContainerExtension)
		{
            ApplicationConfiguration appConfig = new ApplicationConfiguration();
			// Both strings must be non-empty; otherwise nothing is initialised and the caller gets
			// false.
			if(strFileName == "" || appConfig.ProfileFolder == "")
				return false;
			
			this.resultFolderMode = resultFolderMode;
			
			currentProfileConfig = new ProfileConfiguration(appConfig.ProfileFolder);

			try
			{
				EosPKI.Init(appConfig.PKIInitString);
			}
			catch (System.Runtime.InteropServices.COMException err)
			{
				MessageBoxEx.Show("Не удалось инициализировать EosPKI! Сообщение об ошибке: " + err.Message, "Ошибка инициализации компонент");
				Close();
				if(bThrowOuterExceptions) throw err;
				return false;
			}
			// The tree handler keeps the EosPKI instance, so it must be created after Init.
			// SetCurrentStore then points it at the user's stores.
			DecryptionMasterTreeHandler = new PKITreeHandler(EosPKI, (int)ProfileConfiguration.ProfileTypes.DecryptProfile);
			DecryptionMasterTreeHandler.SetCurrentStore(ref userStoreAddress);

			try
			{
				EosCrypto.Init2(appConfig.CryptoInitString);
			}
			catch (System.Runtime.InteropServices.COMException err)
			{
				MessageBoxEx.Show("Не удалось инициализировать EosCrypto! Сообщение об ошибке: " + err.Message, "Ошибка инициализации компонент");
				Close();
				if(bThrowOuterExceptions) throw err;
				return false;
			}

            // Decrypt profiles are appended after the combo's first item, which comes from
            // resources. So list position i maps to combo index i+1, and index 0 means no profile;
            // for example, the third profile (iInd 2) selects index 3.
            List<ProfileConfiguration.ProfileIndex> profileList = currentProfileConfig.GetProfileListByType((int)ProfileConfiguration.ProfileTypes.DecryptProfile);
			int iSelectedIndex = -1;
			for(int iInd = 0; iInd < profileList.Count; iInd++)
			{
				// Names already present are skipped, which keeps a repeated InitializeMaster from
				// duplicating entries; both combos are filled together to keep their indexes
				// aligned.
				if (!profileListComboBox.Items.Contains(profileList[iInd].strProfileName))
				{
                    profileListComboBox.Items.Add(profileList[iInd].strProfileName);
                    profileListComboBox1.Items.Add(profileList[iInd].strProfileName);
				}
				if (strSelectedProfileName == profileList[iInd].strProfileName)
					iSelectedIndex = iInd+1;
			}
			this.bSilentMode = bSilentMode;
			this.bIgnoreContainerExtension = bIgnoreContainerExtension;
			// Compares the part of the name from the last dot with the profile's container mask,
			// exactly and case-sensitively. A mismatch or a missing extension lets the user abort,
			// which makes the method return false.
			if(!bIgnoreContainerExtension && !bSilentMode)
			{
				if (strFileName.LastIndexOf(".") != -1)
				{
                    if (strFileName.Substring(strFileName.LastIndexOf(".")) != currentProfileConfig.decryptionParams.strEncryptedContainerFileMask &&
                         MessageBox.Show("Расширение данного файла \"" + strFileName.Substring(strFileName.LastIndexOf(".")) +
						"\" не соответствует расширению для зашифрованных контейнеров для данного профиля \"" + currentProfileConfig.decryptionParams.strEncryptedContainerFileMask + 
						"\"\r\nВы уверены, что хотите продолжить?", "Несоответствие маски файла", MessageBoxButtons.YesNo) == DialogResult.No)
						return false;					
				}
				else
				{
					if(MessageBoxEx.Show("Расширение данного файла отсутствует, что не соответствует расширению для зашифрованных контейнеров для данного профиля \"" + currentProfileConfig.decryptionParams.strEncryptedContainerFileMask + 
						"\"\r\nВы уверены, что хотите продолжить?", "Несоответствие маски файла", MessageBoxButtons.YesNo, MessageBoxIcon.None) == DialogResult.No)
					return false;						
				}
			}

			// Selecting an index normally raises profileListComboBox_SelectedIndexChanged, which
			// loads the profile, fills the certificate tree and the result fields.
			if (iSelectedIndex == -1)
				profileListComboBox.SelectedIndex = 0;
			else
				profileListComboBox.SelectedIndex = iSelectedIndex;

			// A fresh context menu on every call. Its one item opens the full view of the selected
			// certificate.
			certificatesTree.ContextMenu = new ContextMenu();
			MenuItem ShowFullCertInfoItem = new MenuItem("Показать полную информацию о сертификате");
			ShowFullCertInfoItem.Click += new System.EventHandler(ShowFullCertInfo_Click);
			if (!certificatesTree.ContextMenu.MenuItems.Contains(ShowFullCertInfoItem))
				certificatesTree.ContextMenu.MenuItems.Add(ShowFullCertInfoItem);

			if(resultFolderMode == (int) ApplicationConfiguration.ResultFolderModes.UseSrcFileFolder)
			{
				// Keeps everything up to and including the last backslash. For example,
				// "C:\in\a.dcl" gives "C:\in\".
				decFileFolder.Text = strFileName.Substring(0, strFileName.LastIndexOf("\\") + 1);
				decFileFolder.ReadOnly = true;
				bSaveFolderToProfile = false;
				browseResultFolderButton.Enabled = false;
			}

            // A result path given by the caller fixes name and folder and locks the mask, so page
            // two only confirms them.
            if (strResultFileName != "")
            {
                bSaveFolderToProfile = false;
                decFileName.Text = strResultFileName.Substring(strResultFileName.LastIndexOf("\\") + 1);
                decFileFolder.Text = strResultFileName.Substring(0, strResultFileName.LastIndexOf("\\") + 1);
                decFileName.ReadOnly = true;
                decFileFolder.ReadOnly = true;
                decFileMask.ReadOnly = true;
                browseResultFolderButton.Enabled = false;
            }

			// Silent mode needs a result path. If the caller gave none, a temporary file name is
			// used and the name fields are locked to it.
			if(this.bSilentMode)
			{
				bSaveFolderToProfile = false;
				if(strResultFileName == "")
				{
					strResultFileName = Path.GetTempFileName();
					//Чтобы файл не занимал имени временного, которые будут вызваны позднее, его требуется удалить
					//http://www.activekb.ru/article/00032/09/5232  
					File.Delete(strResultFileName);
					// The mask is cleared and disabled because the temporary name must not be
					// rewritten from the container name.
					decFileMask.Text = "";
					decFileMask.Enabled = false;
					decFileName.Text = Path.GetFileName(strResultFileName);
					decFileName.ReadOnly = true;
					decFileFolder.Text = Path.GetDirectoryName(strResultFileName);
					decFileFolder.ReadOnly = true;
				}
                // Index 0 means no profile matched, so there are no stored parameters and the user
                // must complete the wizard. With a profile, button17_Click decrypts straight away.
                if (profileListComboBox.SelectedIndex == 0)
                {
                    LoadFormHandler.StopThread();
                    if (bIsFirstInit)
                    {
                        TopMost = true;
                        bIsFirstInit = false;
                    }
                    this.bSilentMode = false;
                    this.ShowDialog();
                }
                else
                {
                    button17_Click(null, null);
                }
				
				// bSilentMode is still true only when button17_Click was called, so this shows the
				// wizard on page two after that call failed.
				if(bShowDialogOnError && this.bSilentMode)
				{
					LoadFormHandler.StopThread();
					if (bIsFirstInit)
					{
						TopMost = true;
						bIsFirstInit = false;
					}
					if(DecryptionMaster.SelectedIndex == 0)
						DecryptionMaster.SelectedIndex = 1;
					this.bSilentMode = false;
					this.ShowDialog();
				}
			}

			// Reached in every case that returns true, including after a modal ShowDialog above
			// has closed.
			LoadFormHandler.StopThread();
			if (bIsFirstInit)
			{
				TopMost = true;
				bIsFirstInit = false;
			}
			
			return true;
		}


		/// <summary>
		/// Back button on page two.
		/// </summary>
		private void button16_Click(object sender, System.EventArgs e)
		{
			DecryptionMaster.SelectedIndex = DecryptionMaster.SelectedIndex - 1;
		}

		/// <summary>
		/// Performs the decryption into the folder and name given on page two. Every failure
		/// re-enables the page-two fields, sets bShowDialogOnError, removes any copy it made where
		/// shown, and returns without closing. In silent mode the page checks are skipped.
		/// </summary>
		private void button17_Click(object sender, System.EventArgs e)
		{
			if(!bSilentMode)
			{
				if(!FileNameSelectionPageLeft())
				{
					bShowDialogOnError = true;
					decFileName.ReadOnly = false;
					decFileFolder.ReadOnly = false;
					decFileMask.ReadOnly = false;
					browseResultFolderButton.Enabled = true;
					return;
				}
			}

			try
			{
                // The target is the folder without trailing backslashes, then one backslash, then
                // the name. For example, "C:\out\" and "a.txt" give "C:\out\a.txt". File.Copy does
                // not overwrite, so an existing target lands in the catch below.
                File.Copy(strFileName, decFileFolder.Text.TrimEnd(new char[] { '\\' }) + "\\" + decFileName.Text);

			}
			catch (System.IO.IOException err)
			{
				bool bFileNotSaved = true;
				// On Yes the existing target is deleted and the copy retried; a No, or a failed
				// retry, leaves bFileNotSaved true.
				if(MessageBoxEx.Show("Произошла ошибка при сохрании расшифрованного файла.\r\nСообщение об ошибке: " + err.Message + ".\r\nЖелаете, чтобы расшифрованный файл был все равно сохранен под данным именем?",
                    "Сохранение расшифрованного файла", MessageBoxButtons.YesNo, MessageBoxIcon.None) == DialogResult.Yes)
				{
					try
					{
						// Deleting the container itself would lose it, so its own name is refused.
						if (string.Compare(Path.GetFullPath(strFileName), Path.GetFullPath(decFileFolder.Text.TrimEnd(new char[] { '\\' }) + "\\" + decFileName.Text), true) == 0)
							throw new System.IO.IOException("Имя расшифрованного файла совпадает с именем зашифрованного контейнера");
						File.Delete(decFileFolder.Text.TrimEnd(new char[] { '\\' }) + "\\" + decFileName.Text);
						File.Copy(strFileName, decFileFolder.Text.TrimEnd(new char[] { '\\' }) + "\\" + decFileName.Text);
						bFileNotSaved = false;
					}
					catch (System.Exception err2)
					{
						MessageBoxEx.Show("Произошла ошибка при сохрании расшифрованного файла.\r\nСообщение об ошибке: " + err2.Message, "Сохранение расшифрованного файла");
					}
				}
				if (bFileNotSaved)
				{
					bShowDialogOnError = true;
					decFileName.ReadOnly = false;
					decFileFolder.ReadOnly = false;
					decFileMask.ReadOnly = false;
					browseResultFolderButton.Enabled = true;
					return;
				}
			}

			// The stores are selected again, using the current address list, before decrypting;
			// failing that, the copy just made is deleted.
			if(!DecryptionMasterTreeHandler.SetCurrentStore(ref userStoreAddress))
			{
				bShowDialogOnError = true;
				decFileName.ReadOnly = false;
				decFileFolder.ReadOnly = false;
				decFileMask.ReadOnly = false;
				browseResultFolderButton.Enabled = true;
				try
				{
                    File.Delete(decFileFolder.Text.TrimEnd(new char[] { '\\' }) + "\\" + decFileName.Text);
				}
				catch{}
				return;
			}

            ApplicationConfiguration appConfig = new ApplicationConfiguration();
			try
			{
                // Decrypts the copy in place with the profile's certificate, the one set when page
                // one was left.
                EosCrypto.Decrypt2(decFileFolder.Text.TrimEnd(new char[] { '\\' }) + "\\" + decFileName.Text, currentProfileConfig.decryptionParams.strUserCert);

            }
			catch (System.Runtime.InteropServices.COMException err)
			{
				MessageBoxEx.Show("Не удалось расшифровать зашифрованный контейнер с указанными параметрами!\r\nСообщение об ошибке: " + err.Message, "Ошибка расшифровывания");
				bShowDialogOnError = true;
				decFileName.ReadOnly = false;
				decFileFolder.ReadOnly = false;
				decFileMask.ReadOnly = false;
				browseResultFolderButton.Enabled = true;
				try
				{
                    File.Delete(decFileFolder.Text.TrimEnd(new char[] { '\\' }) + "\\" + decFileName.Text);
				}
				catch{}
				return;
			}

            // Published only after success, so the caller sees a result path only for a decrypted
            // file.
            strResultFileName = decFileFolder.Text.TrimEnd(new char[] { '\\' }) + "\\" + decFileName.Text;

			if(!bSilentMode)
			{
				MessageBoxEx.Show("Зашифрованный контейнер успешно расшифрован!", "Успешное завершение операции");

				// With no profile loaded, or with the save-as-new box ticked, the user is offered
				// a new profile. Otherwise changes made on page two are offered as an update to
				// the loaded one.
				if(currentProfileConfig.strProfileName == "" || currentProfileConfig.iProfileType == -1 || saveNewProfileCheckBox.Checked)
				{
					if(MessageBoxEx.Show("Вы желаете сохранить данные параметры расшифровывания в профиле?", "Сохранение профиля", MessageBoxButtons.YesNo, MessageBoxIcon.None) == DialogResult.Yes)
					{
						currentProfileConfig.iProfileType = (int)ProfileConfiguration.ProfileTypes.DecryptProfile;
                        ProfileSaveForm saveForm = new ProfileSaveForm();
						saveForm.AttachProfileParameters(currentProfileConfig);
						saveForm.ShowDialog(this);
					}
				}
				else if(bProfileWasChanged)
				{
					if(MessageBoxEx.Show("Вы желаете сохранить изменения в данном профиле?", "Сохранение профиля", MessageBoxButtons.YesNo, MessageBoxIcon.None) == DialogResult.Yes)
						if(!currentProfileConfig.WriteProfile())
							MessageBoxEx.Show("Не удалось сохранить профиль!", "Ошибка сохранения профиля");
				}
			}
			// Closes in both silent and interactive mode, and also ends a ShowDialog started by
			// InitializeMaster.
			Close();
		}

		/// <summary>
		/// Child nodes hold details, so the certificate id is always taken from the level-0 node.
		/// </summary>
		private void ShowFullCertInfo_Click(object sender, System.EventArgs e)
		{
			if(certificatesTree.SelectedNode != null)
			{
				TreeNode curNode;
				if(certificatesTree.SelectedNode.Level == 0)
					curNode = certificatesTree.SelectedNode;
				else
					curNode = certificatesTree.SelectedNode.Parent;
				
				try
				{
					EosPKI.ShowCert2(curNode.Text);
				}
				catch(System.Runtime.InteropServices.COMException err)
				{
					// A COM message containing "NEED" is taken to mean the certificate is missing
					// from the chosen store, and gets its own text.
					if(err.Message.IndexOf("NEED") != -1)
						MessageBoxEx.Show("Не удалось показать полную информацию о сертификате, так как он отсутствует в выбранном хранилище сертификатов получателей!");
					else MessageBoxEx.Show("Не удалось показать полную информацию о сертификате! Сообщение об ошибке: " + err.Message, "Ошибка показа информации о сертификате");
				}
			}
			else
				MessageBoxEx.Show("Пожалуйста, выберите сертификат из представленного списка", "Ошибка идентификатора сертификата");
		}

		//действия при смене текущего профиля
		private void profileListComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Mirrors the index into the page-two combo. That combo's handler copies back only
			// when the indexes differ, so the pair does not loop.
			if (!ProfileSelectedIndexesAreEqual())
                profileListComboBox1.SelectedIndex = profileListComboBox.SelectedIndex;

			// The save-as-new box only makes sense when a real profile (index above 0) is loaded,
			// and loading it starts with no pending changes.
			if(profileListComboBox.SelectedIndex != 0)
			{
				saveNewProfileCheckBox.Visible = true;
				bProfileWasChanged = false;
			}
			else
				saveNewProfileCheckBox.Visible = false;

			// Replaces currentProfileConfig with the profile chosen in the combo. The tree, mask
			// and certificate box below all read from it, so this must come first.
			DecryptionMasterTreeHandler.ReadProfileFromBase(ref this.currentProfileConfig, ref profileListComboBox);

			bool bAreCertsInStore = FillCertificatesTreeFromRecepientsList();

			// Setting the mask raises decFileMask_TextChanged, which adds a missing dot and
			// derives decFileName. The check below also repairs the stored profile so that the
			// next load is correct.
			decFileMask.Text = currentProfileConfig.decryptionParams.strEncryptedContainerFileMask;
			if (decFileMask.Text.IndexOf(".") == -1)
			{
				MessageBoxEx.Show("В профиле указано неверное расширение файлов зашифрованных контейнеров. Запись профиля будет скорректирована", "Ошибка параметров профиля");
				decFileMask.Text = "." + decFileMask.Text;
				currentProfileConfig.decryptionParams.strEncryptedContainerFileMask = decFileMask.Text; 
				if (!currentProfileConfig.WriteProfile())
					MessageBoxEx.Show("Не удалось скорректировать параметры профиля", "Ошибка параметров профиля");
			}

            //если результирующий файл не задан, то имя нужно заполнить
            if (strResultFileName == "")
            {
                if (strFileName != "")
                {
                    if (CheckForFileMaskExistanceInFileName(true) == true)
                    {
                        //если да, то забирает нужную часть имени
                        decFileName.Text = strFileName.Substring(strFileName.LastIndexOf("\\") + 1, strFileName.LastIndexOf(decFileMask.Text) - (strFileName.LastIndexOf("\\") + 1));
                    }
                }
                else
                    MessageBoxEx.Show("Передано пустое имя обрабатываемого файла. Мастер будет закрыт", "Ошибка входных параметров");
            }
			
			bool bLoadResultFolder = true;
			// The profile's folder is only loaded when nothing else has fixed the folder and the
			// box is still empty.
			if (strResultFileName != "" || resultFolderMode == (int) ApplicationConfiguration.ResultFolderModes.UseSrcFileFolder ||  decFileFolder.Text != "")
				bLoadResultFolder = false;

			if (bLoadResultFolder)
			{
				ProfileFolderLoader profileLoader = new ProfileFolderLoader(this);
                profileLoader.LoadResultFilesFolder(ref currentProfileConfig, ref decFileFolder, "зашифрованных контейнеров");
			}

			// No recipient's key is available, so silent decryption cannot succeed and the wizard
			// is shown for the user.
			if (!bAreCertsInStore && bSilentMode)
			{
				bSilentMode = false;
				ShowDialog();
			}
		
			
			// Without a profile, the wizard starts at certificate selection; with one, it goes
			// straight to page two and raises DecryptionMaster_Selected and its checks.
			if(profileListComboBox.SelectedIndex == 0)
			{
				DecryptionMaster.SelectedIndex = 0;
				bCertificateWasSelected = false;
			}
			else
				DecryptionMaster.SelectedIndex = 1;

			selectedCertIdTextBox.Text = currentProfileConfig.decryptionParams.strUserCert;
		}

		/// <summary>
		/// Returns true when the mask is empty or equals the container's extension from the last
		/// dot (case-sensitive). When bSilent is true a mismatch just gives false. Otherwise the
		/// user either agrees to continue, which disables the mask, marks it via Tag and clears the
		/// name, or declines, which closes the form; both return false.
		/// </summary>
		private bool CheckForFileMaskExistanceInFileName(bool bSilent)
		{
			if(decFileMask.Text != "")
			{
				if(strFileName.LastIndexOf(".") != -1)
				{
					if(strFileName.Substring(strFileName.LastIndexOf(".")) != decFileMask.Text)
					{
						if(!bSilent)
						{
							if(MessageBoxEx.Show("Указанное расширение файлов зашифрованных контейнеров не найдено в имени выбранного файла.\r\nВы уверены, что хотите продолжить работу с этим файлом?", "Ошибка имени файла зашифрованного контейнера", System.Windows.Forms.MessageBoxButtons.YesNo, MessageBoxIcon.None) == DialogResult.Yes)
							{
								MessageBoxEx.Show("Для сохранения расшифрованного файла необходимо будет ввести его имя вручную", "Ошибка имени файла зашифрованного контейнера");
								decFileMask.Enabled = false;
								decFileMask.Tag = true;
								decFileName.Text = "";
								return false;
							}
							Close();
							return false;
						}
						else
							return false;
					}
				}
				else
				{
					if(!bSilent)
					{
						if(MessageBoxEx.Show("Указанное расширение файлов зашифрованных контейнеров не найдено в имени выбранного файла.\r\nВы уверены, что хотите продолжить работу с этим файлом?", "Ошибка имени файла зашифрованного контейнера", System.Windows.Forms.MessageBoxButtons.YesNo, MessageBoxIcon.None) == DialogResult.Yes)
						{
							MessageBoxEx.Show("Для сохранения расшифрованного файла необходимо будет ввести его имя вручную", "Ошибка имени файла зашифрованного контейнера");
							decFileMask.Enabled = false;
							decFileMask.Tag = true;
							decFileName.Text = "";
							return false;
						}
						Close();
						return false;
					}
					else
						return false;
				}
			}
			return true;
		}

		//проверки при переходе на категорию профиля не требуется
		private void DecryptionMaster_Selected(object sender, System.Windows.Forms.TabControlEventArgs e)
		{			
			// Any move past page one must pass CertSelectionPageLeft, which stores the chosen
			// certificate in the profile. On failure the user is sent back and the box shows the
			// profile's certificate again.
			if(DecryptionMaster.SelectedIndex > 0)
				if(!DecryptionMasterTreeHandler.CertSelectionPageLeft(ref bCertificateWasSelected, ref currentProfileConfig, ref bProfileWasChanged, ref currentProfileConfig.decryptionParams.strUserCert, selectedCertIdTextBox.Text, ref certificatesTree, ref userStoreAddress))
				{
					DecryptionMaster.SelectedIndex = 0;
					bCertificateWasSelected = false;
					selectedCertIdTextBox.Text = currentProfileConfig.decryptionParams.strUserCert;
				}
		}

		/// <summary>
		/// Opens a folder picker starting at the current folder, or at the container's folder when
		/// empty; a locked box ignores clicks.
		/// </summary>
		private void decFileFolder_Click(object sender, System.EventArgs e)
		{
			try
			{
				if(decFileFolder.ReadOnly)
					return;
				string strDescription = "Выберите папку для сохранения полученных расшифрованных файлов:";
				string strResultFileFolder;
				string strPathToInitialize;
				if(decFileFolder.Text != "")
					strPathToInitialize = decFileFolder.Text;
				else
					strPathToInitialize = strFileName.Substring(0, strFileName.LastIndexOf("\\") + 1);
				ProfileFolderLoader profileLoader = new ProfileFolderLoader(this);
				profileLoader.SelectFileFolder(strDescription, strPathToInitialize, out strResultFileFolder);
				decFileFolder.Text = strResultFileFolder;
			}
			catch(System.IO.IOException err)
			{
				MessageBoxEx.Show("Произошла ошибка при выборе папки для сохранения полученного расшифрованного файла. Сообщение об ошибке:\r\n" + err.Message + "\r\nПожалуйста, выберите другую папку"
					, "Ошибка выбора папки для сохранения полученного расшифрованного файла", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Nodes painted for a missing private key are ignored. Clicking a detail node moves the
		/// selection to its parent, which raises this handler again for the certificate node.
		/// </summary>
		private void certificatesTree_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			if(certificatesTree.SelectedNode != null)
                if (certificatesTree.SelectedNode.Text != "" )
			{
                    if (certificatesTree.SelectedNode.BackColor == Color.DarkRed || certificatesTree.SelectedNode.ForeColor == Color.Yellow) return;
				if(certificatesTree.SelectedNode.Level == 0)
				{
					selectedCertIdTextBox.Text = certificatesTree.SelectedNode.Text;
					bCertificateWasSelected = true;
				
				}
				else
					certificatesTree.SelectedNode = certificatesTree.SelectedNode.Parent;
			}
		}

		/// <summary>
		/// Forces a leading dot. For example, typing "dcl" becomes ".dcl"; the rewrite raises this
		/// handler again, the cleared text stops that nested call, and AppendText raises it once
		/// more with a valid mask. The result name is then the container name without that mask, or
		/// the full container name on a mismatch.
		/// </summary>
		private void decFileMask_TextChanged(object sender, System.EventArgs e)
		{
			if(decFileMask.Text != "")
			{
				if (decFileMask.Text.IndexOf(".") == -1)
				{
					string strMask = decFileMask.Text;
					decFileMask.Text = "";
					decFileMask.AppendText(".");
					decFileMask.AppendText(strMask);
				}
                    if (CheckForFileMaskExistanceInFileName(true) == true)
                    {
                        decFileName.Text = strFileName.Substring(strFileName.LastIndexOf("\\") + 1, strFileName.LastIndexOf(decFileMask.Text) - (strFileName.LastIndexOf("\\") + 1));
                    }
                    else 
                    {
                        decFileName.Text = strFileName.Substring(strFileName.LastIndexOf("\\") + 1);
                    }
			}
		}

		/// <summary>
		/// Unused step handlers: none of button5, button14, button1 or button2 is wired to them in
		/// InitializeComponent.
		/// </summary>
		private void button5_Click(object sender, System.EventArgs e)
		{
			DecryptionMaster.SelectedIndex = DecryptionMaster.SelectedIndex + 1;
		}

		private void button14_Click(object sender, System.EventArgs e)
		{
			DecryptionMaster.SelectedIndex = DecryptionMaster.SelectedIndex - 1;
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			DecryptionMaster.SelectedIndex = DecryptionMaster.SelectedIndex + 1;
		}

		private void button2_Click(object sender, System.EventArgs e)
		{
			DecryptionMaster.SelectedIndex = DecryptionMaster.SelectedIndex - 1;
		}

		/// <summary>
		/// Next button on page one and the form's AcceptButton. The page change goes through
		/// DecryptionMaster_Selected.
		/// </summary>
		private void button4_Click_1(object sender, System.EventArgs e)
		{
			DecryptionMaster.SelectedIndex = DecryptionMaster.SelectedIndex + 1;
		}

		private void browseResultFolderButton_Click(object sender, System.EventArgs e)
		{
			decFileFolder_Click(sender, e);
		}

		/// <summary>
		/// Checks page two before decryption and returns false after telling the user what is
		/// wrong. The order is: folder, name, forbidden characters, mask against the container
		/// name, then syncing mask and folder into the profile when no result path was given.
		/// </summary>
		private bool FileNameSelectionPageLeft()
		{
			decFileFolder.Text = decFileFolder.Text.Trim();
			decFileName.Text = decFileName.Text.Trim();
			if(decFileFolder.Text == "")
			{
				MessageBoxEx.Show("Пожалуйста, выберите папку для сохранения полученных расшифрованных файлов.", "Ошибка параметров профиля");
				return false;
			}
			if(decFileName.Text == "")
			{
				MessageBoxEx.Show("Пожалуйста, введите имя файла для сохранения полученных расшифрованных файлов.", "Ошибка параметров профиля");
				return false;
			}	

			// Builds the list without duplicates and a printable string of the characters for the
			// error message.
			char[] forbiddenSymbols = new char[] {'*', '?', '<', '>', '/', '|', ':', '\\', '"'}; //символы, запрещенные для имени файлов
            string strForbiddenSymbols = "";
            List<char> distinctForbiddenSymbols = new List<char>();
            foreach (char ch in forbiddenSymbols)
            {
                if (distinctForbiddenSymbols.FindIndex(delegate(char c) 
                    {
                        return ch == c;
                    }) == -1)
                {
                    distinctForbiddenSymbols.Add(ch);
                }
            }
            foreach (char ch in distinctForbiddenSymbols)
            {
                strForbiddenSymbols += ch.ToString();
            }
 			if(decFileName.Text.IndexOfAny(distinctForbiddenSymbols.ToArray()) != -1)
			{
				MessageBoxEx.Show(string.Format("Имя файла не может содержать следующие символы: {0}.\r\nПожалуйста, введите корректное имя файла", strForbiddenSymbols), "Ошибка ввода имени файла", System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			// Tag is true after the user agreed to a mismatched extension (Convert.ToBoolean(null)
			// is false), so the mask check is skipped then.
			if(!Convert.ToBoolean(decFileMask.Tag) && !CheckForFileMaskExistanceInFileName(false))
				return false;

			if(decFileName.Text == "")
				return false;

			// A fixed result path means nothing from page two is saved to the profile.
			if(strResultFileName == "")
			{
				//сохраняем маску файла в профиле, дабы мы минимизировали ввод информации в дальнейшем
				if(currentProfileConfig.strProfileName != "" && currentProfileConfig.iProfileType != -1 && !bProfileWasChanged)
				{
					ApplicationConfiguration appConfig = new ApplicationConfiguration();
					// For a loaded, unchanged profile, a different mask, or a different folder
					// when the folder is not pinned to the source, asks first. Yes updates the
					// profile; Cancel restores the profile values and stays on the page; No
					// continues without saving.
					if((decFileMask.Text != currentProfileConfig.decryptionParams.strEncryptedContainerFileMask)
						|| (appConfig.ResultFolderMode != ApplicationConfiguration.ResultFolderModes.UseSrcFileFolder && currentProfileConfig.decryptionParams.strDecryptedFilesFolder != decFileFolder.Text))
					{
						DialogResult dlgr = MessageBoxEx.Show("Вы уверены, что хотите изменить настройки данного профиля?", "Изменение параметров работы с зашифрованным контейнером", System.Windows.Forms.MessageBoxButtons.YesNoCancel, MessageBoxIcon.None);
						if(dlgr == DialogResult.Yes)
						{
							currentProfileConfig.decryptionParams.strEncryptedContainerFileMask = decFileMask.Text;
							if(bSaveFolderToProfile) 
								currentProfileConfig.decryptionParams.strDecryptedFilesFolder = decFileFolder.Text;
							bProfileWasChanged = true;
						}
						else if(dlgr == DialogResult.Cancel)
						{
							decFileMask.Text = currentProfileConfig.decryptionParams.strEncryptedContainerFileMask;
							decFileFolder.Text = currentProfileConfig.decryptionParams.strDecryptedFilesFolder;
							return false;
						}
					}
				}
				else
				{
					// Without a loaded profile, the values go straight into the configuration that
					// a later save would write.
					currentProfileConfig.decryptionParams.strEncryptedContainerFileMask = decFileMask.Text;
					currentProfileConfig.decryptionParams.strDecryptedFilesFolder = decFileFolder.Text;
				}
			}
			return true;
		}

        /// <summary>
        /// Shared by the settings buttons on both pages. After the settings dialog it reruns
        /// InitializeMaster with the selected profile's name, then the profile handler, since an
        /// unchanged index raises no change event.
        /// </summary>
        private void SettingsButton_Click(object sender, EventArgs e)
        {
            ContextMenuHandlerConfiguration configurationForm = new ContextMenuHandlerConfiguration();
            configurationForm.ShowDialog(this);
            userStoreAddress = configurationForm.CurrentConfiguration.UserStoreAddressList;
            this.InitializeMaster(profileListComboBox.SelectedIndex != 0 ? profileListComboBox.Items[profileListComboBox.SelectedIndex].ToString() : "", bSilentMode, (int)configurationForm.CurrentConfiguration.ResultFolderMode, bIgnoreContainerExtension);
            profileListComboBox_SelectedIndexChanged(null, null);
        }
        private void refreshDecryptButton_Click(object sender, EventArgs e)
        {
            // Rebuilding asks the crypto and PKI objects again for each recipient, so the wait
            // cursor covers it.
            this.Cursor = Cursors.WaitCursor;
            this.FillCertificatesTreeFromRecepientsList();
            this.Cursor = Cursors.Default;
        }


        #region Profiles List Synchronization
        /// <summary>
        /// Проверяет, совпадают ли выбранные индексы обоих списков профилей
        /// </summary>
        /// <returns>Возвращает true - если индексы совпадают, false - если индексы не совпадают</returns>
        private bool ProfileSelectedIndexesAreEqual()
        {
            // Index 0 in either combo means no profile; the two lists are filled in the same
            // order.
            if (this.profileListComboBox.SelectedIndex != this.profileListComboBox1.SelectedIndex)
            {
                return false;
            }
            return true;
        }


        private void profileListComboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!ProfileSelectedIndexesAreEqual())
                this.profileListComboBox.SelectedIndex = profileListComboBox1.SelectedIndex;
        }
        #endregion

        /// <summary>
        /// Recipients of the encrypted container as the crypto object lists them (CertCount,
        /// CertID1..N). With bOnlyWithPrivateKey only those whose private key is in the user's
        /// stores are kept; when there is none, the first recipient is kept, so that Decrypt2
        /// reports the missing key. Errors are shown when bShowErrors (an empty list comes back),
        /// otherwise thrown to the caller.
        /// </summary>
        private List<string> GetRecipients(string strFileName, ApplicationConfiguration appConfig, bool bOnlyWithPrivateKey, bool bShowErrors)
        {
            List<string> recipients = new List<string>(0);
            try
            {
                object recipientsList = null;
                EosCrypto.GetRecepientsList(strFileName, ref recipientsList);
                Scripting.IDictionary recipientsDict = (Scripting.IDictionary)recipientsList;
                // CertCount gives the number of entries and the ids are stored as CertID1 through
                // CertIDn; a count of 0 gives an empty list.
                for (int i = 1; i <= Convert.ToInt32(recipientsDict["CertCount"]); i++)
                    recipients.Add(Convert.ToString(recipientsDict["CertID" + i.ToString()]));
            }
            catch (System.Exception err)
            {
                if (!bShowErrors) throw;
                MessageBoxEx.Show("Не удалось получить список получателей зашифрованного контейнера! Сообщение об ошибке: " + err.Message, "Ошибка получения списка получателей");
                return recipients;
            }
            if (!bOnlyWithPrivateKey || recipients.Count == 0)
                return recipients;

            // DecryptDCL has set no store yet: the user's stores become the current ones here.
            EosPKI.Init(appConfig.PKIInitString);
            List<string> storeAddress = appConfig.UserStoreAddressList;
            new PKITreeHandler(EosPKI, (int)ProfileConfiguration.ProfileTypes.DecryptProfile).SetCurrentStore(ref storeAddress);
            // HasPrivateKey with no node only queries the store, and keeps ids in their original
            // order.
            List<string> recipientsWithKey = recipients.FindAll(delegate(string certId) { return HasPrivateKey(certId, null); });
            if (recipientsWithKey.Count == 0)
                recipientsWithKey.Add(recipients[0]);
            return recipientsWithKey;
        }

        /// <summary>
        /// Whether the certificate and its private key are in the current stores; certNode, if
        /// given, gets the certificate's details, or the error as its tool tip.
        /// </summary>
        private bool HasPrivateKey(string certId, TreeNode certNode)
        {
            // GetCertInfo3 fills this dictionary by ref; on a COM error the certificate counts as
            // having no key.
            object info = new Scripting.DictionaryClass();
            try
            {
                EosPKI.GetCertInfo3(certId, 1, ref info);
            }
            catch (System.Runtime.InteropServices.COMException err)
            {
                if (certNode != null) certNode.ToolTipText = err.Message;
                return false;
            }
            Scripting.IDictionary certInfo = (Scripting.IDictionary)info;
            if (certNode != null)
            {
                certNode.ToolTipText = Convert.ToString(certInfo["Description"]);
                certNode.Nodes.Add("Владелец: " + Convert.ToString(certInfo["Description"]));
                certNode.Nodes.Add("Издатель: " + Convert.ToString(certInfo["Issuer"]));
                certNode.Nodes.Add("Действителен с " + Convert.ToString(certInfo["ValidFrom"]) + " по " + Convert.ToString(certInfo["ValidTo"]));
            }
            return Convert.ToBoolean(certInfo["HasPrivateKey"]);
        }

        /// <summary>
        /// Fills the tree with the container's recipients, one level-0 node per certificate. Those
        /// with a private key here are bold; the others get the colours certificatesTree_AfterSelect
        /// refuses. The profile's certificate is selected when it is a recipient. Returns whether
        /// any recipient has its key here.
        /// </summary>
        private bool FillCertificatesTreeFromRecepientsList()
        {
            bool bAreCertsInStore = false;
            certificatesTree.Nodes.Clear();
            bCertificateWasSelected = false;
            // bShowErrors is true, so a failed read shows a message and leaves the tree empty, and
            // false is returned.
            foreach (string certId in GetRecipients(strFileName, new ApplicationConfiguration(), false, true))
            {
                TreeNode certNode = new TreeNode(certId);
                if (HasPrivateKey(certId, certNode))
                {
                    certNode.NodeFont = new Font(certificatesTree.Font, FontStyle.Bold);
                    certNode.Nodes.Add("HasPrivateKey", "Имеется закрытый ключ");
                    bAreCertsInStore = true;
                }
                else
                {
                    certNode.ToolTipText += " (закрытый ключ отсутствует)";
                    certNode.BackColor = Color.DarkRed;
                    certNode.ForeColor = Color.Yellow;
                }
                certificatesTree.Nodes.Add(certNode);
                // A recipient without a key is never preselected, even if it is the profile's
                // certificate.
                if (certId == currentProfileConfig.decryptionParams.strUserCert && certNode.BackColor != Color.DarkRed)
                    certificatesTree.SelectedNode = certNode;
            }
            return bAreCertsInStore;
        }

        /// <summary>
        /// File picker for the result, starting in the current folder or the container's folder. An
        /// empty name from the picker leaves decFileName unchanged.
        /// </summary>
        private void browseResultFile_Click(object sender, EventArgs e)
        {
            string strSelectionMessage = "Выберите файл для сохранения расшифрованного файла:";
            string strResultFolder = "";
            string strDefaultFolder = "";
            if (decFileFolder.Text != "")
                strDefaultFolder = decFileFolder.Text;
            else
                strDefaultFolder = strFileName.Substring(0, strFileName.LastIndexOf("\\") + 1);
            string strSelectedFileName = "";
            ProfileFolderLoader profileLoader = new ProfileFolderLoader(this);
            profileLoader.SelectFileName(strSelectionMessage, strDefaultFolder, out strResultFolder, out strSelectedFileName);
            // The folder is taken only when the box is editable, as in the other wizards.
            if (!string.IsNullOrEmpty(strResultFolder) && !decFileFolder.ReadOnly) decFileFolder.Text = strResultFolder;
            if (!string.IsNullOrEmpty(strSelectedFileName)) decFileName.Text = strSelectedFileName;
        }
    }
}
