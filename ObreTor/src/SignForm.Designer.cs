namespace ObreTor
{
    partial class SignForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.Windows.Forms.Label label1;
            System.Windows.Forms.Label label7;
            System.Windows.Forms.Label label6;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SignForm));
            this.SignatureMasterPage3 = new System.Windows.Forms.TabPage();
            this.browseResultFileButton = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.profileListComboBox3 = new System.Windows.Forms.ComboBox();
            this.signatureComment = new System.Windows.Forms.RichTextBox();
            this.sigFileFolder = new System.Windows.Forms.TextBox();
            this.sigFileName = new System.Windows.Forms.TextBox();
            this.sigFileMask = new System.Windows.Forms.TextBox();
            this.saveNewProfileCheckBox = new System.Windows.Forms.CheckBox();
            this.button10 = new System.Windows.Forms.Button();
            this.button9 = new System.Windows.Forms.Button();
            this.browseResultFolderButton = new System.Windows.Forms.Button();
            this.label10 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.SignatureMasterPage2 = new System.Windows.Forms.TabPage();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.profileListComboBox2 = new System.Windows.Forms.ComboBox();
            this.button6 = new System.Windows.Forms.Button();
            this.button7 = new System.Windows.Forms.Button();
            this.base64CheckBox = new System.Windows.Forms.CheckBox();
            this.attachedSignatureCheckbox = new System.Windows.Forms.CheckBox();
            this.SignatureMasterPage1 = new System.Windows.Forms.TabPage();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.profileListComboBox = new System.Windows.Forms.ComboBox();
            this.refreshUserButton = new System.Windows.Forms.Button();
            this.SettingsButton = new System.Windows.Forms.Button();
            this.selectedCertIdTextBox = new System.Windows.Forms.TextBox();
            this.button4 = new System.Windows.Forms.Button();
            this.certificatesTree = new System.Windows.Forms.TreeView();
            this.SignatureMaster = new System.Windows.Forms.TabControl();
            this.SettingsButton1 = new System.Windows.Forms.Button();
            this.SettingsButton2 = new System.Windows.Forms.Button();
            label1 = new System.Windows.Forms.Label();
            label7 = new System.Windows.Forms.Label();
            label6 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label3 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label14 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label2 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label4 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label11 = new System.Windows.Forms.Label();
            this.SignatureMasterPage3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SignatureMasterPage2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SignatureMasterPage1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SignatureMaster.SuspendLayout();
            this.SuspendLayout();
            this.GotFocus += new System.EventHandler(this.SignForm_GotFocus);
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(14, 219);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(202, 13);
            label1.TabIndex = 39;
            label1.Text = "Комментарий к электронной подписи:";
            // 
            // label7
            // 
            label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            label7.Location = new System.Drawing.Point(14, 77);
            label7.Name = "label7";
            label7.Size = new System.Drawing.Size(556, 45);
            label7.TabIndex = 1;
            label7.Text = "При использовании присоединенной подписи содержимое подписываемого файла будет сохранено внутри контейнера электронной подписи. При этом связь с исходным подписываемым файлом будет потеряна.";
            // 
            // label6
            // 
            label6.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            label6.Location = new System.Drawing.Point(14, 154);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(556, 45);
            label6.TabIndex = 17;
            label6.Text = resources.GetString("label6.Text");
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(14, 54);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(287, 13);
            label3.TabIndex = 9;
            label3.Text = "Список доступных сертификатов в данном хранилище:";
            // 
            // label14
            // 
            label14.AutoSize = true;
            label14.Location = new System.Drawing.Point(14, 323);
            label14.Name = "label14";
            label14.Size = new System.Drawing.Size(223, 13);
            label14.TabIndex = 24;
            label14.Text = "Идентификатор выбранного сертификата:";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(6, 16);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(319, 13);
            label2.TabIndex = 20;
            label2.Text = "Имя выбранного профиля для выполнения данной операции:";
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(6, 16);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(319, 13);
            label4.TabIndex = 20;
            label4.Text = "Имя выбранного профиля для выполнения данной операции:";
            // 
            // label11
            // 
            label11.AutoSize = true;
            label11.Location = new System.Drawing.Point(6, 16);
            label11.Name = "label11";
            label11.Size = new System.Drawing.Size(319, 13);
            label11.TabIndex = 20;
            label11.Text = "Имя выбранного профиля для выполнения данной операции:";
            // 
            // SignatureMasterPage3
            // 
            this.SignatureMasterPage3.Controls.Add(this.SettingsButton2);
            this.SignatureMasterPage3.Controls.Add(this.browseResultFileButton);
            this.SignatureMasterPage3.Controls.Add(this.groupBox2);
            this.SignatureMasterPage3.Controls.Add(label1);
            this.SignatureMasterPage3.Controls.Add(this.signatureComment);
            this.SignatureMasterPage3.Controls.Add(this.sigFileFolder);
            this.SignatureMasterPage3.Controls.Add(this.sigFileName);
            this.SignatureMasterPage3.Controls.Add(this.sigFileMask);
            this.SignatureMasterPage3.Controls.Add(this.saveNewProfileCheckBox);
            this.SignatureMasterPage3.Controls.Add(this.button10);
            this.SignatureMasterPage3.Controls.Add(this.button9);
            this.SignatureMasterPage3.Controls.Add(this.browseResultFolderButton);
            this.SignatureMasterPage3.Controls.Add(this.label10);
            this.SignatureMasterPage3.Controls.Add(this.label9);
            this.SignatureMasterPage3.Controls.Add(this.label8);
            this.SignatureMasterPage3.Location = new System.Drawing.Point(4, 24);
            this.SignatureMasterPage3.Name = "SignatureMasterPage3";
            this.SignatureMasterPage3.Size = new System.Drawing.Size(586, 409);
            this.SignatureMasterPage3.TabIndex = 3;
            this.SignatureMasterPage3.Text = "Выбор имени файла подписи";
            this.SignatureMasterPage3.UseVisualStyleBackColor = true;
            // 
            // browseResultFileButton
            // 
            this.browseResultFileButton.Location = new System.Drawing.Point(459, 130);
            this.browseResultFileButton.Name = "browseResultFileButton";
            this.browseResultFileButton.Size = new System.Drawing.Size(113, 20);
            this.browseResultFileButton.TabIndex = 41;
            this.browseResultFileButton.Text = "Выбрать...";
            this.browseResultFileButton.UseVisualStyleBackColor = true;
            this.browseResultFileButton.Click += new System.EventHandler(this.browseResultFile_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(label11);
            this.groupBox2.Controls.Add(this.profileListComboBox3);
            this.groupBox2.Location = new System.Drawing.Point(8, 5);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(570, 42);
            this.groupBox2.TabIndex = 40;
            this.groupBox2.TabStop = false;
            // 
            // profileListComboBox3
            // 
            this.profileListComboBox3.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.profileListComboBox3.FormattingEnabled = true;
            this.profileListComboBox3.Items.AddRange(new object[] {
            "новый профиль"});
            this.profileListComboBox3.Location = new System.Drawing.Point(331, 13);
            this.profileListComboBox3.Name = "profileListComboBox3";
            this.profileListComboBox3.Size = new System.Drawing.Size(233, 21);
            this.profileListComboBox3.TabIndex = 19;
            this.profileListComboBox3.SelectedIndexChanged += new System.EventHandler(this.profileListComboBox3_SelectedIndexChanged);
            // 
            // signatureComment
            // 
            this.signatureComment.EnableAutoDragDrop = true;
            this.signatureComment.Location = new System.Drawing.Point(17, 235);
            this.signatureComment.Name = "signatureComment";
            this.signatureComment.Size = new System.Drawing.Size(555, 101);
            this.signatureComment.TabIndex = 38;
            this.signatureComment.Text = "";
            // 
            // sigFileFolder
            // 
            this.sigFileFolder.Location = new System.Drawing.Point(17, 187);
            this.sigFileFolder.Name = "sigFileFolder";
            this.sigFileFolder.Size = new System.Drawing.Size(427, 20);
            this.sigFileFolder.TabIndex = 6;
            this.sigFileFolder.Click += new System.EventHandler(this.sigFileFolder_Click);
            // 
            // sigFileName
            // 
            this.sigFileName.Location = new System.Drawing.Point(17, 130);
            this.sigFileName.Name = "sigFileName";
            this.sigFileName.Size = new System.Drawing.Size(427, 20);
            this.sigFileName.TabIndex = 5;
            // 
            // sigFileMask
            // 
            this.sigFileMask.Location = new System.Drawing.Point(236, 57);
            this.sigFileMask.Name = "sigFileMask";
            this.sigFileMask.Size = new System.Drawing.Size(140, 20);
            this.sigFileMask.TabIndex = 4;
            this.sigFileMask.TextChanged += new System.EventHandler(this.sigFileMask_TextChanged);
            // 
            // saveNewProfileCheckBox
            // 
            this.saveNewProfileCheckBox.AutoSize = true;
            this.saveNewProfileCheckBox.Location = new System.Drawing.Point(17, 342);
            this.saveNewProfileCheckBox.Name = "saveNewProfileCheckBox";
            this.saveNewProfileCheckBox.Size = new System.Drawing.Size(226, 17);
            this.saveNewProfileCheckBox.TabIndex = 37;
            this.saveNewProfileCheckBox.Text = "Сохранить настройки в новом профиле";
            this.saveNewProfileCheckBox.UseVisualStyleBackColor = true;
            this.saveNewProfileCheckBox.Visible = false;
            // 
            // button10
            // 
            this.button10.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.button10.Location = new System.Drawing.Point(17, 365);
            this.button10.Name = "button10";
            this.button10.Size = new System.Drawing.Size(120, 30);
            this.button10.TabIndex = 17;
            this.button10.Text = "Назад";
            this.button10.UseVisualStyleBackColor = true;
            this.button10.Click += new System.EventHandler(this.button10_Click);
            // 
            // button9
            // 
            this.button9.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.button9.Location = new System.Drawing.Point(452, 365);
            this.button9.Name = "button9";
            this.button9.Size = new System.Drawing.Size(120, 30);
            this.button9.TabIndex = 16;
            this.button9.Text = "Готово";
            this.button9.UseVisualStyleBackColor = true;
            this.button9.Click += new System.EventHandler(this.button9_Click);
            // 
            // browseResultFolderButton
            // 
            this.browseResultFolderButton.Location = new System.Drawing.Point(459, 186);
            this.browseResultFolderButton.Name = "browseResultFolderButton";
            this.browseResultFolderButton.Size = new System.Drawing.Size(113, 20);
            this.browseResultFolderButton.TabIndex = 7;
            this.browseResultFolderButton.Text = "Обзор...";
            this.browseResultFolderButton.UseVisualStyleBackColor = true;
            this.browseResultFolderButton.Click += new System.EventHandler(this.browseResultFolderButton_Click);
            // 
            // label10
            // 
            this.label10.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label10.Location = new System.Drawing.Point(14, 166);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(520, 19);
            this.label10.TabIndex = 3;
            this.label10.Text = "Папка для сохранения полученной электронной подписи:";
            // 
            // label9
            // 
            this.label9.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label9.Location = new System.Drawing.Point(14, 96);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(558, 31);
            this.label9.TabIndex = 2;
            this.label9.Text = "Имя файла для сохранения электронной подписи (по-умолчанию - имя исходного файла с добавлением выбранного расширения):";
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(14, 60);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(229, 17);
            this.label8.TabIndex = 0;
            this.label8.Text = "Расширение файла электронной подписи:";
            // 
            // SignatureMasterPage2
            // 
            this.SignatureMasterPage2.Controls.Add(this.SettingsButton1);
            this.SignatureMasterPage2.Controls.Add(this.groupBox3);
            this.SignatureMasterPage2.Controls.Add(label6);
            this.SignatureMasterPage2.Controls.Add(this.button6);
            this.SignatureMasterPage2.Controls.Add(this.button7);
            this.SignatureMasterPage2.Controls.Add(this.base64CheckBox);
            this.SignatureMasterPage2.Controls.Add(label7);
            this.SignatureMasterPage2.Controls.Add(this.attachedSignatureCheckbox);
            this.SignatureMasterPage2.Location = new System.Drawing.Point(4, 24);
            this.SignatureMasterPage2.Name = "SignatureMasterPage2";
            this.SignatureMasterPage2.Size = new System.Drawing.Size(586, 409);
            this.SignatureMasterPage2.TabIndex = 2;
            this.SignatureMasterPage2.Text = "Выбор типа и формата подписи";
            this.SignatureMasterPage2.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(label4);
            this.groupBox3.Controls.Add(this.profileListComboBox2);
            this.groupBox3.Location = new System.Drawing.Point(8, 5);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(570, 42);
            this.groupBox3.TabIndex = 32;
            this.groupBox3.TabStop = false;
            // 
            // profileListComboBox2
            // 
            this.profileListComboBox2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.profileListComboBox2.FormattingEnabled = true;
            this.profileListComboBox2.Items.AddRange(new object[] {
            "новый профиль"});
            this.profileListComboBox2.Location = new System.Drawing.Point(331, 13);
            this.profileListComboBox2.Name = "profileListComboBox2";
            this.profileListComboBox2.Size = new System.Drawing.Size(233, 21);
            this.profileListComboBox2.TabIndex = 19;
            this.profileListComboBox2.SelectedIndexChanged += new System.EventHandler(this.profileListComboBox2_SelectedIndexChanged);
            // 
            // button6
            // 
            this.button6.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.button6.Location = new System.Drawing.Point(17, 365);
            this.button6.Name = "button6";
            this.button6.Size = new System.Drawing.Size(120, 30);
            this.button6.TabIndex = 16;
            this.button6.Text = "Назад";
            this.button6.UseVisualStyleBackColor = true;
            this.button6.Click += new System.EventHandler(this.button6_Click);
            // 
            // button7
            // 
            this.button7.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.button7.Location = new System.Drawing.Point(452, 365);
            this.button7.Name = "button7";
            this.button7.Size = new System.Drawing.Size(120, 30);
            this.button7.TabIndex = 15;
            this.button7.Text = "Далее";
            this.button7.UseVisualStyleBackColor = true;
            this.button7.Click += new System.EventHandler(this.button7_Click);
            // 
            // base64CheckBox
            // 
            this.base64CheckBox.AutoSize = true;
            this.base64CheckBox.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.base64CheckBox.Location = new System.Drawing.Point(17, 134);
            this.base64CheckBox.Name = "base64CheckBox";
            this.base64CheckBox.Size = new System.Drawing.Size(346, 17);
            this.base64CheckBox.TabIndex = 3;
            this.base64CheckBox.Text = "Сохранить электронную цифровую подпись в формате Base 64";
            this.base64CheckBox.UseVisualStyleBackColor = true;
            // 
            // attachedSignatureCheckbox
            // 
            this.attachedSignatureCheckbox.AutoSize = true;
            this.attachedSignatureCheckbox.Location = new System.Drawing.Point(17, 57);
            this.attachedSignatureCheckbox.Name = "attachedSignatureCheckbox";
            this.attachedSignatureCheckbox.Size = new System.Drawing.Size(286, 17);
            this.attachedSignatureCheckbox.TabIndex = 0;
            this.attachedSignatureCheckbox.Text = "Использовать присоединенную цифровую подпись";
            this.attachedSignatureCheckbox.UseVisualStyleBackColor = true;
            // 
            // SignatureMasterPage1
            // 
            this.SignatureMasterPage1.Controls.Add(this.groupBox1);
            this.SignatureMasterPage1.Controls.Add(this.refreshUserButton);
            this.SignatureMasterPage1.Controls.Add(this.SettingsButton);
            this.SignatureMasterPage1.Controls.Add(label14);
            this.SignatureMasterPage1.Controls.Add(this.selectedCertIdTextBox);
            this.SignatureMasterPage1.Controls.Add(this.button4);
            this.SignatureMasterPage1.Controls.Add(label3);
            this.SignatureMasterPage1.Controls.Add(this.certificatesTree);
            this.SignatureMasterPage1.Location = new System.Drawing.Point(4, 24);
            this.SignatureMasterPage1.Name = "SignatureMasterPage1";
            this.SignatureMasterPage1.Padding = new System.Windows.Forms.Padding(3);
            this.SignatureMasterPage1.Size = new System.Drawing.Size(586, 409);
            this.SignatureMasterPage1.TabIndex = 1;
            this.SignatureMasterPage1.Text = "Выбор сертификата пользователя";
            this.SignatureMasterPage1.UseVisualStyleBackColor = true;
            this.SignatureMasterPage1.Enter += new System.EventHandler(this.SignatureMasterPage2_Enter);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(label2);
            this.groupBox1.Controls.Add(this.profileListComboBox);
            this.groupBox1.Location = new System.Drawing.Point(8, 5);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(570, 42);
            this.groupBox1.TabIndex = 31;
            this.groupBox1.TabStop = false;
            // 
            // profileListComboBox
            // 
            this.profileListComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.profileListComboBox.FormattingEnabled = true;
            this.profileListComboBox.Items.AddRange(new object[] {
            "новый профиль"});
            this.profileListComboBox.Location = new System.Drawing.Point(331, 13);
            this.profileListComboBox.Name = "profileListComboBox";
            this.profileListComboBox.Size = new System.Drawing.Size(233, 21);
            this.profileListComboBox.TabIndex = 19;
            this.profileListComboBox.SelectedIndexChanged += new System.EventHandler(this.profileListComboBox_SelectedIndexChanged);
            // 
            // refreshUserButton
            // 
            this.refreshUserButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.refreshUserButton.Location = new System.Drawing.Point(497, 70);
            this.refreshUserButton.Name = "refreshUserButton";
            this.refreshUserButton.Size = new System.Drawing.Size(75, 23);
            this.refreshUserButton.TabIndex = 30;
            this.refreshUserButton.Text = "Обновить";
            this.refreshUserButton.UseVisualStyleBackColor = true;
            this.refreshUserButton.Click += new System.EventHandler(this.refreshUserButton_Click);
            // 
            // SettingsButton
            // 
            this.SettingsButton.Location = new System.Drawing.Point(326, 365);
            this.SettingsButton.Name = "SettingsButton";
            this.SettingsButton.Size = new System.Drawing.Size(120, 30);
            this.SettingsButton.TabIndex = 29;
            this.SettingsButton.Text = "Настройки";
            this.SettingsButton.UseVisualStyleBackColor = true;
            this.SettingsButton.Click += new System.EventHandler(this.SettingsButton_Click);
            // 
            // selectedCertIdTextBox
            // 
            this.selectedCertIdTextBox.Location = new System.Drawing.Point(17, 339);
            this.selectedCertIdTextBox.Name = "selectedCertIdTextBox";
            this.selectedCertIdTextBox.ReadOnly = true;
            this.selectedCertIdTextBox.Size = new System.Drawing.Size(555, 20);
            this.selectedCertIdTextBox.TabIndex = 23;
            this.selectedCertIdTextBox.TabStop = false;
            // 
            // button4
            // 
            this.button4.Location = new System.Drawing.Point(452, 365);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(120, 30);
            this.button4.TabIndex = 10;
            this.button4.Text = "Далее";
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new System.EventHandler(this.button4_Click);
            // 
            // certificatesTree
            // 
            this.certificatesTree.Location = new System.Drawing.Point(17, 70);
            this.certificatesTree.Name = "certificatesTree";
            this.certificatesTree.Size = new System.Drawing.Size(555, 239);
            this.certificatesTree.TabIndex = 8;
            this.certificatesTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.certificatesTree_AfterSelect);
            // 
            // SignatureMaster
            // 
            this.SignatureMaster.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
            this.SignatureMaster.Controls.Add(this.SignatureMasterPage1);
            this.SignatureMaster.Controls.Add(this.SignatureMasterPage2);
            this.SignatureMaster.Controls.Add(this.SignatureMasterPage3);
            this.SignatureMaster.Dock = System.Windows.Forms.DockStyle.Fill;
            this.SignatureMaster.ItemSize = new System.Drawing.Size(60, 20);
            this.SignatureMaster.Location = new System.Drawing.Point(0, 0);
            this.SignatureMaster.Name = "SignatureMaster";
            this.SignatureMaster.SelectedIndex = 0;
            this.SignatureMaster.Size = new System.Drawing.Size(594, 437);
            this.SignatureMaster.TabIndex = 2;
            this.SignatureMaster.Selected += new System.Windows.Forms.TabControlEventHandler(this.SignatureMaster_Selected);
            // 
            // SettingsButton1
            // 
            this.SettingsButton1.Location = new System.Drawing.Point(326, 365);
            this.SettingsButton1.Name = "SettingsButton1";
            this.SettingsButton1.Size = new System.Drawing.Size(120, 30);
            this.SettingsButton1.TabIndex = 33;
            this.SettingsButton1.Text = "Настройки";
            this.SettingsButton1.UseVisualStyleBackColor = true;
            this.SettingsButton1.Click += new System.EventHandler(this.SettingsButton_Click);
            // 
            // SettingsButton2
            // 
            this.SettingsButton2.Location = new System.Drawing.Point(326, 365);
            this.SettingsButton2.Name = "SettingsButton2";
            this.SettingsButton2.Size = new System.Drawing.Size(120, 30);
            this.SettingsButton2.TabIndex = 42;
            this.SettingsButton2.Text = "Настройки";
            this.SettingsButton2.UseVisualStyleBackColor = true;
            this.SettingsButton2.Click += new System.EventHandler(this.SettingsButton_Click);
            // 
            // SignForm
            // 
            this.AcceptButton = this.button4;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(594, 437);
            this.Controls.Add(this.SignatureMaster);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(600, 465);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(600, 465);
            this.Name = "SignForm";
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Мастер создания электронной подписи";
            this.SignatureMasterPage3.ResumeLayout(false);
            this.SignatureMasterPage3.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.SignatureMasterPage2.ResumeLayout(false);
            this.SignatureMasterPage2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.SignatureMasterPage1.ResumeLayout(false);
            this.SignatureMasterPage1.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.SignatureMaster.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TabPage SignatureMasterPage3;
        private System.Windows.Forms.RichTextBox signatureComment;
        private System.Windows.Forms.TextBox sigFileFolder;
        private System.Windows.Forms.TextBox sigFileName;
        private System.Windows.Forms.TextBox sigFileMask;
        private System.Windows.Forms.CheckBox saveNewProfileCheckBox;
        private System.Windows.Forms.Button button10;
        private System.Windows.Forms.Button button9;
        private System.Windows.Forms.Button browseResultFolderButton;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TabPage SignatureMasterPage2;
        private System.Windows.Forms.Button button6;
        private System.Windows.Forms.Button button7;
        private System.Windows.Forms.CheckBox base64CheckBox;
        private System.Windows.Forms.CheckBox attachedSignatureCheckbox;
        private System.Windows.Forms.TabPage SignatureMasterPage1;
        private System.Windows.Forms.Button refreshUserButton;
        private System.Windows.Forms.Button SettingsButton;
        private System.Windows.Forms.TextBox selectedCertIdTextBox;
        private System.Windows.Forms.Button button4;
        private System.Windows.Forms.TreeView certificatesTree;
        private System.Windows.Forms.TabControl SignatureMaster;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.ComboBox profileListComboBox2;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ComboBox profileListComboBox;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.ComboBox profileListComboBox3;
        private System.Windows.Forms.Button browseResultFileButton;
        private System.Windows.Forms.Button SettingsButton1;
        private System.Windows.Forms.Button SettingsButton2;
    }
}
