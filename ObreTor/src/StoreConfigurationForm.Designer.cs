using System.Windows.Forms;
using System.Drawing;

namespace ObreTor
{
    partial class StoreConfigurationForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private Label label2;
        private TabPage UserStoreAddresPage;
        private Button nextButton1;
        /// <summary>
        /// Page order must stay user, verify, encrypt, because the Selected handler maps tab
        /// indexes 0, 1 and 2 to these three store lists.
        /// </summary>
        private TabControl storeConfigurationTabControl;
        private TabPage VerifyStoreAddressPage;
        private Button cancelButton2;
        private Button nextButton2;
        private TabPage EncryptionMasterPage3;
        private Button cancelButton3;
        /// <summary>
        /// Finishes the dialog from every page: outside wizard mode nextButton1 and nextButton2
        /// call its handler, which closes the form only when all three lists are selected.
        /// </summary>
        private Button nextButton3;
        private Button reset1;
        private Button reset2;
        private Button reset3;
        private TreeView userStoresAndCerts;
        private GroupBox groupBox1;
        private Button removeUserStoreButton;
        private Button addUserStoreButton;
        private GroupBox groupBox2;
        private TreeView verifyStoresAndCerts;
        private Button removeVerifyStoreButton;
        private Button addVerifyStoreButton;
        private GroupBox groupBox3;
        private TreeView encryptStoresAndCerts;
        private Button removeEncrStoreButton;
        private Button addEncrStoreButton;
        private TreeView treeView1;
        private Button button1;
        private Button button2;
        private Button cancelButton1;
        private Button refreshUserButton;
        private Button refreshVerifyButton;
        private Button refreshEncryptButton;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components is never assigned in InitializeComponent, so this branch is skipped;
            // child controls are disposed by base.Dispose.
            if (disposing && (components != null))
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
            this.label2 = new Label();
            this.UserStoreAddresPage = new TabPage();
            this.cancelButton1 = new Button();
            this.groupBox1 = new GroupBox();
            this.refreshUserButton = new Button();
            this.userStoresAndCerts = new TreeView();
            this.removeUserStoreButton = new Button();
            this.addUserStoreButton = new Button();
            this.reset1 = new Button();
            this.nextButton1 = new Button();
            this.storeConfigurationTabControl = new TabControl();
            this.VerifyStoreAddressPage = new TabPage();
            this.groupBox2 = new GroupBox();
            this.refreshVerifyButton = new Button();
            this.verifyStoresAndCerts = new TreeView();
            this.removeVerifyStoreButton = new Button();
            this.addVerifyStoreButton = new Button();
            this.reset2 = new Button();
            this.cancelButton2 = new Button();
            this.nextButton2 = new Button();
            this.EncryptionMasterPage3 = new TabPage();
            this.groupBox3 = new GroupBox();
            this.refreshEncryptButton = new Button();
            this.encryptStoresAndCerts = new TreeView();
            this.removeEncrStoreButton = new Button();
            this.addEncrStoreButton = new Button();
            this.reset3 = new Button();
            this.cancelButton3 = new Button();
            this.nextButton3 = new Button();
            this.treeView1 = new TreeView();
            this.button1 = new Button();
            this.button2 = new Button();
            Label label1 = new Label();
            Label label3 = new Label();
            this.UserStoreAddresPage.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.storeConfigurationTabControl.SuspendLayout();
            this.VerifyStoreAddressPage.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.EncryptionMasterPage3.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(35, 323);
            label1.Name = "label1";
            label1.Size = new Size(298, 13);
            label1.TabIndex = 22;
            label1.Text = "Полный адрес выбранного в данный момент хранилища:";
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(32, 85);
            label3.Name = "label3";
            label3.Size = new Size(255, 13);
            label3.TabIndex = 3;
            label3.Text = "Список доступных хранилищ по данному адресу:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(35, 25);
            this.label2.Name = "label2";
            this.label2.Size = new Size(271, 13);
            this.label2.TabIndex = 19;
            this.label2.Text = "Выберите расположение хранилища сертификатов:";
            // 
            // UserStoreAddresPage
            // 
            this.UserStoreAddresPage.Controls.Add(this.cancelButton1);
            this.UserStoreAddresPage.Controls.Add(this.groupBox1);
            this.UserStoreAddresPage.Controls.Add(this.reset1);
            this.UserStoreAddresPage.Controls.Add(this.nextButton1);
            this.UserStoreAddresPage.Location = new Point(4, 22);
            this.UserStoreAddresPage.Name = "UserStoreAddresPage";
            this.UserStoreAddresPage.Padding = new Padding(3);
            this.UserStoreAddresPage.Size = new Size(576, 416);
            this.UserStoreAddresPage.TabIndex = 11;
            this.UserStoreAddresPage.Text = "Пользовательские сертификаты";
            this.UserStoreAddresPage.UseVisualStyleBackColor = true;
            // 
            // cancelButton1
            // 
            this.cancelButton1.ImeMode = ImeMode.NoControl;
            this.cancelButton1.Location = new Point(19, 366);
            this.cancelButton1.Name = "cancelButton1";
            this.cancelButton1.Size = new Size(120, 30);
            this.cancelButton1.TabIndex = 19;
            this.cancelButton1.Text = "Отмена";
            this.cancelButton1.UseVisualStyleBackColor = true;
            this.cancelButton1.Click += new System.EventHandler(this.cancelButton1_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.refreshUserButton);
            this.groupBox1.Controls.Add(this.userStoresAndCerts);
            this.groupBox1.Controls.Add(this.removeUserStoreButton);
            this.groupBox1.Controls.Add(this.addUserStoreButton);
            this.groupBox1.Location = new Point(10, 10);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(555, 350);
            this.groupBox1.TabIndex = 7;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Список хранилищ с содержащимися в них сертификатами:";
            // 
            // refreshUserButton
            // 
            this.refreshUserButton.AutoSize = true;
            this.refreshUserButton.Location = new Point(467, 20);
            this.refreshUserButton.Name = "refreshUserButton";
            this.refreshUserButton.Size = new Size(75, 23);
            this.refreshUserButton.TabIndex = 7;
            this.refreshUserButton.Text = "Обновить";
            this.refreshUserButton.UseVisualStyleBackColor = true;
            this.refreshUserButton.Click += new System.EventHandler(this.refreshUserButton_Click);
            // 
            // userStoresAndCerts
            // 
            this.userStoresAndCerts.Location = new Point(9, 19);
            this.userStoresAndCerts.Name = "userStoresAndCerts";
            this.userStoresAndCerts.Size = new Size(534, 287);
            this.userStoresAndCerts.TabIndex = 6;
            // 
            // removeUserStoreButton
            // 
            this.removeUserStoreButton.Location = new Point(9, 312);
            this.removeUserStoreButton.Name = "removeUserStoreButton";
            this.removeUserStoreButton.Size = new Size(150, 30);
            this.removeUserStoreButton.TabIndex = 4;
            this.removeUserStoreButton.Text = "Удалить хранилище";
            this.removeUserStoreButton.UseVisualStyleBackColor = true;
            this.removeUserStoreButton.Click += new System.EventHandler(this.removeUserStoreButton_Click);
            // 
            // addUserStoreButton
            // 
            this.addUserStoreButton.Location = new Point(393, 312);
            this.addUserStoreButton.Name = "addUserStoreButton";
            this.addUserStoreButton.Size = new Size(150, 30);
            this.addUserStoreButton.TabIndex = 4;
            this.addUserStoreButton.Text = "Добавить хранилище";
            this.addUserStoreButton.UseVisualStyleBackColor = true;
            this.addUserStoreButton.Click += new System.EventHandler(this.addUserStoreButton_Click);
            // 
            // reset1
            // 
            this.reset1.Location = new Point(190, 365);
            this.reset1.Name = "reset1";
            this.reset1.Size = new Size(200, 31);
            this.reset1.TabIndex = 4;
            this.reset1.Text = "Отменить сделанные изменения";
            this.reset1.UseVisualStyleBackColor = true;
            this.reset1.Click += new System.EventHandler(this.reset1_Click);
            // 
            // nextButton1
            // 
            this.nextButton1.Location = new Point(435, 365);
            this.nextButton1.Name = "nextButton1";
            this.nextButton1.Size = new Size(120, 30);
            this.nextButton1.TabIndex = 4;
            this.nextButton1.Text = "Сохранить";
            this.nextButton1.UseVisualStyleBackColor = true;
            this.nextButton1.Click += new System.EventHandler(this.nextButton1_Click);
            // 
            // storeConfigurationTabControl
            // 
            this.storeConfigurationTabControl.Controls.Add(this.UserStoreAddresPage);
            this.storeConfigurationTabControl.Controls.Add(this.VerifyStoreAddressPage);
            this.storeConfigurationTabControl.Controls.Add(this.EncryptionMasterPage3);
            this.storeConfigurationTabControl.Dock = DockStyle.Fill;
            this.storeConfigurationTabControl.Location = new Point(0, 0);
            this.storeConfigurationTabControl.Name = "storeConfigurationTabControl";
            this.storeConfigurationTabControl.SelectedIndex = 0;
            this.storeConfigurationTabControl.Size = new Size(584, 442);
            this.storeConfigurationTabControl.TabIndex = 0;
            this.storeConfigurationTabControl.Selected += new TabControlEventHandler(this.storeConfigurationTabControl_Selected);
            // 
            // VerifyStoreAddressPage
            // 
            this.VerifyStoreAddressPage.Controls.Add(this.groupBox2);
            this.VerifyStoreAddressPage.Controls.Add(this.reset2);
            this.VerifyStoreAddressPage.Controls.Add(this.cancelButton2);
            this.VerifyStoreAddressPage.Controls.Add(this.nextButton2);
            this.VerifyStoreAddressPage.Location = new Point(4, 22);
            this.VerifyStoreAddressPage.Name = "VerifyStoreAddressPage";
            this.VerifyStoreAddressPage.Padding = new Padding(3);
            this.VerifyStoreAddressPage.Size = new Size(576, 416);
            this.VerifyStoreAddressPage.TabIndex = 13;
            this.VerifyStoreAddressPage.Text = "Отправители ЭП";
            this.VerifyStoreAddressPage.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.refreshVerifyButton);
            this.groupBox2.Controls.Add(this.verifyStoresAndCerts);
            this.groupBox2.Controls.Add(this.removeVerifyStoreButton);
            this.groupBox2.Controls.Add(this.addVerifyStoreButton);
            this.groupBox2.Location = new Point(10, 10);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(555, 350);
            this.groupBox2.TabIndex = 24;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Список хранилищ с содержащимися в них сертификатами:";
            // 
            // refreshVerifyButton
            // 
            this.refreshVerifyButton.Location = new Point(467, 20);
            this.refreshVerifyButton.Name = "refreshVerifyButton";
            this.refreshVerifyButton.Size = new Size(75, 23);
            this.refreshVerifyButton.TabIndex = 8;
            this.refreshVerifyButton.Text = "Обновить";
            this.refreshVerifyButton.UseVisualStyleBackColor = true;
            this.refreshVerifyButton.Click += new System.EventHandler(this.refreshVerifyButton_Click);
            // 
            // verifyStoresAndCerts
            // 
            this.verifyStoresAndCerts.Location = new Point(9, 19);
            this.verifyStoresAndCerts.Name = "verifyStoresAndCerts";
            this.verifyStoresAndCerts.Size = new Size(534, 287);
            this.verifyStoresAndCerts.TabIndex = 6;
            // 
            // removeVerifyStoreButton
            // 
            this.removeVerifyStoreButton.Location = new Point(9, 312);
            this.removeVerifyStoreButton.Name = "removeVerifyStoreButton";
            this.removeVerifyStoreButton.Size = new Size(150, 30);
            this.removeVerifyStoreButton.TabIndex = 4;
            this.removeVerifyStoreButton.Text = "Удалить хранилище";
            this.removeVerifyStoreButton.UseVisualStyleBackColor = true;
            this.removeVerifyStoreButton.Click += new System.EventHandler(this.removeVerifyStoreButton_Click);
            // 
            // addVerifyStoreButton
            // 
            this.addVerifyStoreButton.Location = new Point(393, 312);
            this.addVerifyStoreButton.Name = "addVerifyStoreButton";
            this.addVerifyStoreButton.Size = new Size(150, 30);
            this.addVerifyStoreButton.TabIndex = 4;
            this.addVerifyStoreButton.Text = "Добавить хранилище";
            this.addVerifyStoreButton.UseVisualStyleBackColor = true;
            this.addVerifyStoreButton.Click += new System.EventHandler(this.addVerifyStoreButton_Click);
            // 
            // reset2
            // 
            this.reset2.Location = new Point(190, 365);
            this.reset2.Name = "reset2";
            this.reset2.Size = new Size(200, 30);
            this.reset2.TabIndex = 23;
            this.reset2.Text = "Отменить сделанные изменения";
            this.reset2.UseVisualStyleBackColor = true;
            this.reset2.Click += new System.EventHandler(this.reset2_Click);
            // 
            // cancelButton2
            // 
            this.cancelButton2.ImeMode = ImeMode.NoControl;
            this.cancelButton2.Location = new Point(19, 365);
            this.cancelButton2.Name = "cancelButton2";
            this.cancelButton2.Size = new Size(120, 30);
            this.cancelButton2.TabIndex = 18;
            this.cancelButton2.Text = "Отмена";
            this.cancelButton2.UseVisualStyleBackColor = true;
            this.cancelButton2.Click += new System.EventHandler(this.cancelButton2_Click);
            // 
            // nextButton2
            // 
            this.nextButton2.Location = new Point(435, 365);
            this.nextButton2.Name = "nextButton2";
            this.nextButton2.Size = new Size(120, 30);
            this.nextButton2.TabIndex = 4;
            this.nextButton2.Text = "Сохранить";
            this.nextButton2.UseVisualStyleBackColor = true;
            this.nextButton2.Click += new System.EventHandler(this.nextButton2_Click);
            // 
            // EncryptionMasterPage3
            // 
            this.EncryptionMasterPage3.Controls.Add(this.groupBox3);
            this.EncryptionMasterPage3.Controls.Add(this.reset3);
            this.EncryptionMasterPage3.Controls.Add(this.cancelButton3);
            this.EncryptionMasterPage3.Controls.Add(this.nextButton3);
            this.EncryptionMasterPage3.Location = new Point(4, 22);
            this.EncryptionMasterPage3.Name = "EncryptionMasterPage3";
            this.EncryptionMasterPage3.Padding = new Padding(3);
            this.EncryptionMasterPage3.Size = new Size(576, 416);
            this.EncryptionMasterPage3.TabIndex = 15;
            this.EncryptionMasterPage3.Text = "Получатели зашифрованных файлов";
            this.EncryptionMasterPage3.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.refreshEncryptButton);
            this.groupBox3.Controls.Add(this.encryptStoresAndCerts);
            this.groupBox3.Controls.Add(this.removeEncrStoreButton);
            this.groupBox3.Controls.Add(this.addEncrStoreButton);
            this.groupBox3.Location = new Point(10, 10);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new Size(555, 350);
            this.groupBox3.TabIndex = 26;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Список хранилищ с содержащимися в них сертификатами:";
            // 
            // refreshEncryptButton
            // 
            this.refreshEncryptButton.Location = new Point(467, 20);
            this.refreshEncryptButton.Name = "refreshEncryptButton";
            this.refreshEncryptButton.Size = new Size(75, 23);
            this.refreshEncryptButton.TabIndex = 9;
            this.refreshEncryptButton.Text = "Обновить";
            this.refreshEncryptButton.UseVisualStyleBackColor = true;
            this.refreshEncryptButton.Click += new System.EventHandler(this.refreshEncryptButton_Click);
            // 
            // encryptStoresAndCerts
            // 
            this.encryptStoresAndCerts.Location = new Point(9, 19);
            this.encryptStoresAndCerts.Name = "encryptStoresAndCerts";
            this.encryptStoresAndCerts.Size = new Size(534, 287);
            this.encryptStoresAndCerts.TabIndex = 6;
            // 
            // removeEncrStoreButton
            // 
            this.removeEncrStoreButton.Location = new Point(9, 312);
            this.removeEncrStoreButton.Name = "removeEncrStoreButton";
            this.removeEncrStoreButton.Size = new Size(150, 30);
            this.removeEncrStoreButton.TabIndex = 4;
            this.removeEncrStoreButton.Text = "Удалить хранилище";
            this.removeEncrStoreButton.UseVisualStyleBackColor = true;
            this.removeEncrStoreButton.Click += new System.EventHandler(this.removeEncrStoreButton_Click);
            // 
            // addEncrStoreButton
            // 
            this.addEncrStoreButton.Location = new Point(393, 312);
            this.addEncrStoreButton.Name = "addEncrStoreButton";
            this.addEncrStoreButton.Size = new Size(150, 30);
            this.addEncrStoreButton.TabIndex = 4;
            this.addEncrStoreButton.Text = "Добавить хранилище";
            this.addEncrStoreButton.UseVisualStyleBackColor = true;
            this.addEncrStoreButton.Click += new System.EventHandler(this.addEncrStoreButton_Click);
            // 
            // reset3
            // 
            this.reset3.Location = new Point(190, 365);
            this.reset3.Name = "reset3";
            this.reset3.Size = new Size(200, 30);
            this.reset3.TabIndex = 25;
            this.reset3.Text = "Отменить сделанные изменения";
            this.reset3.UseVisualStyleBackColor = true;
            this.reset3.Click += new System.EventHandler(this.reset3_Click);
            // 
            // cancelButton3
            // 
            this.cancelButton3.ImeMode = ImeMode.NoControl;
            this.cancelButton3.Location = new Point(19, 365);
            this.cancelButton3.Name = "cancelButton3";
            this.cancelButton3.Size = new Size(120, 30);
            this.cancelButton3.TabIndex = 18;
            this.cancelButton3.Text = "Отмена";
            this.cancelButton3.UseVisualStyleBackColor = true;
            this.cancelButton3.Click += new System.EventHandler(this.cancelButton3_Click);
            // 
            // nextButton3
            // 
            this.nextButton3.Location = new Point(435, 365);
            this.nextButton3.Name = "nextButton3";
            this.nextButton3.Size = new Size(120, 30);
            this.nextButton3.TabIndex = 4;
            this.nextButton3.Text = "Сохранить";
            this.nextButton3.UseVisualStyleBackColor = true;
            this.nextButton3.Click += new System.EventHandler(this.nextButton3_Click);
            // 
            // treeView1
            // 
            this.treeView1.LineColor = Color.Empty;
            this.treeView1.Location = new Point(9, 19);
            this.treeView1.Name = "treeView1";
            this.treeView1.Size = new Size(534, 287);
            this.treeView1.TabIndex = 6;
            // 
            // button1
            // 
            this.button1.Location = new Point(9, 312);
            this.button1.Name = "button1";
            this.button1.Size = new Size(150, 30);
            this.button1.TabIndex = 4;
            this.button1.Text = "Удалить хранилище";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Visible = false;
            // 
            // button2
            // 
            this.button2.Location = new Point(393, 312);
            this.button2.Name = "button2";
            this.button2.Size = new Size(150, 30);
            this.button2.TabIndex = 4;
            this.button2.Text = "Добавить хранилище";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Visible = false;
            // 
            // StoreConfigurationForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(584, 442);
            this.Controls.Add(this.storeConfigurationTabControl);
            this.MaximizeBox = false;
            this.MaximumSize = new Size(600, 480);
            this.MinimizeBox = false;
            this.MinimumSize = new Size(600, 480);
            this.Name = "StoreConfigurationForm";
            this.ShowIcon = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Настройка расположения хранилищ сертификатов";
            this.UserStoreAddresPage.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.storeConfigurationTabControl.ResumeLayout(false);
            this.VerifyStoreAddressPage.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.EncryptionMasterPage3.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
