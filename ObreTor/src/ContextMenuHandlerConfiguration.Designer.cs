namespace ObreTor
{
    partial class ContextMenuHandlerConfiguration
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ContextMenuHandlerConfiguration));
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.customInitString = new System.Windows.Forms.TextBox();
            this.enableCustomInitString = new System.Windows.Forms.CheckBox();
            this.button3 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.PKILogFilePathTextBox = new System.Windows.Forms.TextBox();
            this.cryptoAxLogFilePathTextBox = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.logModeComboBox = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.serviceFilePathTextBox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.profileFolder = new System.Windows.Forms.TextBox();
            this.button8 = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.resultFolderMode = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.remoteServerAddress = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.enableRemoteMode = new System.Windows.Forms.CheckBox();
            this.button4 = new System.Windows.Forms.Button();
            this.button5 = new System.Windows.Forms.Button();
            this.storeSelection = new System.Windows.Forms.Button();
            this.timeStampSettings = new System.Windows.Forms.GroupBox();
            this.timeStampServerAddress = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.settingsControl = new System.Windows.Forms.TabControl();
            this.basicSettings = new System.Windows.Forms.TabPage();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.decryptProfileListComboBox = new System.Windows.Forms.ComboBox();
            this.label15 = new System.Windows.Forms.Label();
            this.encryptProfileListComboBox = new System.Windows.Forms.ComboBox();
            this.label14 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.signProfileListComboBox = new System.Windows.Forms.ComboBox();
            this.comSettings = new System.Windows.Forms.TabPage();
            this.tspAndOcspSettings = new System.Windows.Forms.TabPage();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.enableCustomOCSPAddress = new System.Windows.Forms.CheckBox();
            this.customOCSPAddress = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.remoteModeSettings = new System.Windows.Forms.TabPage();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.timeStampSettings.SuspendLayout();
            this.settingsControl.SuspendLayout();
            this.basicSettings.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.comSettings.SuspendLayout();
            this.tspAndOcspSettings.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.remoteModeSettings.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.customInitString);
            this.groupBox2.Controls.Add(this.enableCustomInitString);
            this.groupBox2.Controls.Add(this.button3);
            this.groupBox2.Controls.Add(this.button2);
            this.groupBox2.Controls.Add(this.PKILogFilePathTextBox);
            this.groupBox2.Controls.Add(this.cryptoAxLogFilePathTextBox);
            this.groupBox2.Controls.Add(this.label10);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Controls.Add(this.logModeComboBox);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.button1);
            this.groupBox2.Controls.Add(this.serviceFilePathTextBox);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Location = new System.Drawing.Point(3, 3);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(410, 286);
            this.groupBox2.TabIndex = 11;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Настройки объектов криптографического комплекса";
            // 
            // customInitString
            // 
            this.customInitString.Enabled = false;
            this.customInitString.Location = new System.Drawing.Point(9, 255);
            this.customInitString.Name = "customInitString";
            this.customInitString.Size = new System.Drawing.Size(395, 20);
            this.customInitString.TabIndex = 19;
            // 
            // enableCustomInitString
            // 
            this.enableCustomInitString.AutoSize = true;
            this.enableCustomInitString.Location = new System.Drawing.Point(9, 219);
            this.enableCustomInitString.Name = "enableCustomInitString";
            this.enableCustomInitString.Size = new System.Drawing.Size(333, 17);
            this.enableCustomInitString.TabIndex = 18;
            this.enableCustomInitString.Text = "Включить строку произвольных параметров инициализации";
            this.enableCustomInitString.UseVisualStyleBackColor = true;
            this.enableCustomInitString.CheckedChanged += new System.EventHandler(this.enableCustomInitString_CheckedChanged);
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(293, 187);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(113, 20);
            this.button3.TabIndex = 17;
            this.button3.Text = "Обзор...";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(293, 137);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(113, 20);
            this.button2.TabIndex = 17;
            this.button2.Text = "Обзор...";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // PKILogFilePathTextBox
            // 
            this.PKILogFilePathTextBox.AllowDrop = true;
            this.PKILogFilePathTextBox.BackColor = System.Drawing.SystemColors.Window;
            this.PKILogFilePathTextBox.Location = new System.Drawing.Point(9, 187);
            this.PKILogFilePathTextBox.Name = "PKILogFilePathTextBox";
            this.PKILogFilePathTextBox.ReadOnly = true;
            this.PKILogFilePathTextBox.Size = new System.Drawing.Size(278, 20);
            this.PKILogFilePathTextBox.TabIndex = 16;
            this.PKILogFilePathTextBox.Text = "EosPKILog.log";
            this.PKILogFilePathTextBox.Click += new System.EventHandler(this.PKILogFilePathTextBox_Click);
            // 
            // cryptoAxLogFilePathTextBox
            // 
            this.cryptoAxLogFilePathTextBox.AllowDrop = true;
            this.cryptoAxLogFilePathTextBox.BackColor = System.Drawing.SystemColors.Window;
            this.cryptoAxLogFilePathTextBox.Location = new System.Drawing.Point(9, 137);
            this.cryptoAxLogFilePathTextBox.Name = "cryptoAxLogFilePathTextBox";
            this.cryptoAxLogFilePathTextBox.ReadOnly = true;
            this.cryptoAxLogFilePathTextBox.Size = new System.Drawing.Size(278, 20);
            this.cryptoAxLogFilePathTextBox.TabIndex = 16;
            this.cryptoAxLogFilePathTextBox.Text = "EosCryptoAxLog.log";
            this.cryptoAxLogFilePathTextBox.Click += new System.EventHandler(this.cryptoAxLogFilePathTextBox_Click);
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(6, 239);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(127, 13);
            this.label10.TabIndex = 13;
            this.label10.Text = "Строка инициализации:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 171);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(207, 13);
            this.label5.TabIndex = 13;
            this.label5.Text = "Имя файла протокола компонента PKI:";
            // 
            // logModeComboBox
            // 
            this.logModeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.logModeComboBox.FormattingEnabled = true;
            this.logModeComboBox.Items.AddRange(new object[] {
            "Отключено",
            "Только ошибки",
            "Полное"});
            this.logModeComboBox.Location = new System.Drawing.Point(243, 87);
            this.logModeComboBox.Name = "logModeComboBox";
            this.logModeComboBox.Size = new System.Drawing.Size(160, 21);
            this.logModeComboBox.TabIndex = 15;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 121);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(317, 13);
            this.label4.TabIndex = 13;
            this.label4.Text = "Имя файла протокола компонента работы с криптографией:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 90);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(140, 13);
            this.label3.TabIndex = 14;
            this.label3.Text = "Режим протоколирования";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(290, 49);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(113, 20);
            this.button1.TabIndex = 12;
            this.button1.Text = "Обзор...";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // serviceFilePathTextBox
            // 
            this.serviceFilePathTextBox.AllowDrop = true;
            this.serviceFilePathTextBox.BackColor = System.Drawing.SystemColors.Window;
            this.serviceFilePathTextBox.Location = new System.Drawing.Point(6, 49);
            this.serviceFilePathTextBox.Name = "serviceFilePathTextBox";
            this.serviceFilePathTextBox.ReadOnly = true;
            this.serviceFilePathTextBox.Size = new System.Drawing.Size(278, 20);
            this.serviceFilePathTextBox.TabIndex = 11;
            this.serviceFilePathTextBox.Text = "EosCryptoSvc3.exe";
            this.serviceFilePathTextBox.Click += new System.EventHandler(this.serviceFilePathTextBox_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 22);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(309, 13);
            this.label2.TabIndex = 10;
            this.label2.Text = "Путь к исполняемому файлу криптографического сервиса:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 23);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(179, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Путь к папке хранения профилей:";
            // 
            // profileFolder
            // 
            this.profileFolder.BackColor = System.Drawing.SystemColors.Window;
            this.profileFolder.Location = new System.Drawing.Point(6, 50);
            this.profileFolder.Name = "profileFolder";
            this.profileFolder.ReadOnly = true;
            this.profileFolder.Size = new System.Drawing.Size(278, 20);
            this.profileFolder.TabIndex = 8;
            this.profileFolder.Click += new System.EventHandler(this.profileFolder_Click);
            // 
            // button8
            // 
            this.button8.Location = new System.Drawing.Point(290, 50);
            this.button8.Name = "button8";
            this.button8.Size = new System.Drawing.Size(113, 20);
            this.button8.TabIndex = 9;
            this.button8.Text = "Обзор...";
            this.button8.UseVisualStyleBackColor = true;
            this.button8.Click += new System.EventHandler(this.button8_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.resultFolderMode);
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Controls.Add(this.button8);
            this.groupBox1.Controls.Add(this.profileFolder);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(410, 119);
            this.groupBox1.TabIndex = 10;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Настройки приложения";
            // 
            // resultFolderMode
            // 
            this.resultFolderMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.resultFolderMode.FormattingEnabled = true;
            this.resultFolderMode.Items.AddRange(new object[] {
            "Настраивается для каждого профиля",
            "Рядом с исходным файлом"});
            this.resultFolderMode.Location = new System.Drawing.Point(184, 83);
            this.resultFolderMode.Name = "resultFolderMode";
            this.resultFolderMode.Size = new System.Drawing.Size(219, 21);
            this.resultFolderMode.TabIndex = 11;
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(3, 86);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(175, 17);
            this.label7.TabIndex = 10;
            this.label7.Text = "Место сохранения результатов:\r\n";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.remoteServerAddress);
            this.groupBox3.Controls.Add(this.label6);
            this.groupBox3.Controls.Add(this.enableRemoteMode);
            this.groupBox3.Location = new System.Drawing.Point(3, 3);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(410, 100);
            this.groupBox3.TabIndex = 12;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Настройки режима удаленной проверки подписей";
            // 
            // remoteServerAddress
            // 
            this.remoteServerAddress.AllowDrop = true;
            this.remoteServerAddress.Enabled = false;
            this.remoteServerAddress.Location = new System.Drawing.Point(9, 66);
            this.remoteServerAddress.Name = "remoteServerAddress";
            this.remoteServerAddress.Size = new System.Drawing.Size(394, 20);
            this.remoteServerAddress.TabIndex = 18;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(6, 50);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(244, 13);
            this.label6.TabIndex = 17;
            this.label6.Text = "Адрес сервера удаленной проверки подписей:";
            // 
            // enableRemoteMode
            // 
            this.enableRemoteMode.AutoSize = true;
            this.enableRemoteMode.Location = new System.Drawing.Point(9, 19);
            this.enableRemoteMode.Name = "enableRemoteMode";
            this.enableRemoteMode.Size = new System.Drawing.Size(270, 17);
            this.enableRemoteMode.TabIndex = 0;
            this.enableRemoteMode.Text = "Включить режим удаленной проверки подписей";
            this.enableRemoteMode.UseVisualStyleBackColor = true;
            this.enableRemoteMode.CheckedChanged += new System.EventHandler(this.enableRemoteMode_CheckedChanged);
            // 
            // button4
            // 
            this.button4.Location = new System.Drawing.Point(271, 354);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(160, 30);
            this.button4.TabIndex = 13;
            this.button4.Text = "Готово";
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new System.EventHandler(this.button4_Click);
            // 
            // button5
            // 
            this.button5.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button5.Location = new System.Drawing.Point(6, 354);
            this.button5.Name = "button5";
            this.button5.Size = new System.Drawing.Size(160, 30);
            this.button5.TabIndex = 13;
            this.button5.Text = "Отмена";
            this.button5.UseVisualStyleBackColor = true;
            this.button5.Click += new System.EventHandler(this.button5_Click);
            // 
            // storeSelection
            // 
            this.storeSelection.Location = new System.Drawing.Point(4, 259);
            this.storeSelection.Name = "storeSelection";
            this.storeSelection.Size = new System.Drawing.Size(410, 30);
            this.storeSelection.TabIndex = 14;
            this.storeSelection.Text = "Настройка адресов хранилищ сертификатов";
            this.storeSelection.UseVisualStyleBackColor = true;
            this.storeSelection.Click += new System.EventHandler(this.storeSelection_Click);
            // 
            // timeStampSettings
            // 
            this.timeStampSettings.Controls.Add(this.timeStampServerAddress);
            this.timeStampSettings.Controls.Add(this.label9);
            this.timeStampSettings.Controls.Add(this.label8);
            this.timeStampSettings.Location = new System.Drawing.Point(3, 3);
            this.timeStampSettings.Name = "timeStampSettings";
            this.timeStampSettings.Size = new System.Drawing.Size(406, 106);
            this.timeStampSettings.TabIndex = 15;
            this.timeStampSettings.TabStop = false;
            this.timeStampSettings.Text = "Настройки сервера штампов времени";
            // 
            // timeStampServerAddress
            // 
            this.timeStampServerAddress.AllowDrop = true;
            this.timeStampServerAddress.Location = new System.Drawing.Point(9, 80);
            this.timeStampServerAddress.Name = "timeStampServerAddress";
            this.timeStampServerAddress.Size = new System.Drawing.Size(391, 20);
            this.timeStampServerAddress.TabIndex = 0;
            // 
            // label9
            // 
            this.label9.Location = new System.Drawing.Point(6, 16);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(394, 48);
            this.label9.TabIndex = 17;
            this.label9.Text = "Внимание! Данная настройка будет действовать только при подключении к исполняемому модулю расширения для работы с серверами штампов времени!";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(6, 64);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(178, 13);
            this.label8.TabIndex = 17;
            this.label8.Text = "Адрес сервера штампов времени";
            // 
            // settingsControl
            // 
            this.settingsControl.Controls.Add(this.basicSettings);
            this.settingsControl.Controls.Add(this.comSettings);
            this.settingsControl.Controls.Add(this.tspAndOcspSettings);
            this.settingsControl.Controls.Add(this.remoteModeSettings);
            this.settingsControl.Location = new System.Drawing.Point(6, 12);
            this.settingsControl.Multiline = true;
            this.settingsControl.Name = "settingsControl";
            this.settingsControl.SelectedIndex = 0;
            this.settingsControl.Size = new System.Drawing.Size(425, 336);
            this.settingsControl.SizeMode = System.Windows.Forms.TabSizeMode.FillToRight;
            this.settingsControl.TabIndex = 16;
            // 
            // basicSettings
            // 
            this.basicSettings.Controls.Add(this.groupBox5);
            this.basicSettings.Controls.Add(this.groupBox1);
            this.basicSettings.Controls.Add(this.storeSelection);
            this.basicSettings.Location = new System.Drawing.Point(4, 40);
            this.basicSettings.Name = "basicSettings";
            this.basicSettings.Padding = new System.Windows.Forms.Padding(3);
            this.basicSettings.Size = new System.Drawing.Size(417, 292);
            this.basicSettings.TabIndex = 0;
            this.basicSettings.Text = "Обязательные";
            this.basicSettings.UseVisualStyleBackColor = true;
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.decryptProfileListComboBox);
            this.groupBox5.Controls.Add(this.label15);
            this.groupBox5.Controls.Add(this.encryptProfileListComboBox);
            this.groupBox5.Controls.Add(this.label14);
            this.groupBox5.Controls.Add(this.label13);
            this.groupBox5.Controls.Add(this.signProfileListComboBox);
            this.groupBox5.Location = new System.Drawing.Point(3, 128);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(410, 125);
            this.groupBox5.TabIndex = 15;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Выбор профилей по-умолчанию";
            // 
            // decryptProfileListComboBox
            // 
            this.decryptProfileListComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.decryptProfileListComboBox.FormattingEnabled = true;
            this.decryptProfileListComboBox.Items.AddRange(new object[] {
            "новый профиль"});
            this.decryptProfileListComboBox.Location = new System.Drawing.Point(114, 75);
            this.decryptProfileListComboBox.Name = "decryptProfileListComboBox";
            this.decryptProfileListComboBox.Size = new System.Drawing.Size(290, 21);
            this.decryptProfileListComboBox.TabIndex = 5;
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(4, 78);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(104, 13);
            this.label15.TabIndex = 4;
            this.label15.Text = "Расшифровывание";
            // 
            // encryptProfileListComboBox
            // 
            this.encryptProfileListComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.encryptProfileListComboBox.FormattingEnabled = true;
            this.encryptProfileListComboBox.Items.AddRange(new object[] {
            "новый профиль"});
            this.encryptProfileListComboBox.Location = new System.Drawing.Point(114, 48);
            this.encryptProfileListComboBox.Name = "encryptProfileListComboBox";
            this.encryptProfileListComboBox.Size = new System.Drawing.Size(289, 21);
            this.encryptProfileListComboBox.TabIndex = 3;
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(3, 51);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(72, 13);
            this.label14.TabIndex = 2;
            this.label14.Text = "Шифрование";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(3, 22);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(69, 13);
            this.label13.TabIndex = 1;
            this.label13.Text = "Подписание";
            // 
            // signProfileListComboBox
            // 
            this.signProfileListComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.signProfileListComboBox.FormattingEnabled = true;
            this.signProfileListComboBox.Items.AddRange(new object[] {
            "новый профиль"});
            this.signProfileListComboBox.Location = new System.Drawing.Point(114, 19);
            this.signProfileListComboBox.Name = "signProfileListComboBox";
            this.signProfileListComboBox.Size = new System.Drawing.Size(289, 21);
            this.signProfileListComboBox.TabIndex = 0;
            // 
            // comSettings
            // 
            this.comSettings.Controls.Add(this.groupBox2);
            this.comSettings.Location = new System.Drawing.Point(4, 40);
            this.comSettings.Name = "comSettings";
            this.comSettings.Padding = new System.Windows.Forms.Padding(3);
            this.comSettings.Size = new System.Drawing.Size(417, 292);
            this.comSettings.TabIndex = 1;
            this.comSettings.Text = "Объекты поддержки криптографии";
            this.comSettings.UseVisualStyleBackColor = true;
            // 
            // tspAndOcspSettings
            // 
            this.tspAndOcspSettings.Controls.Add(this.groupBox4);
            this.tspAndOcspSettings.Controls.Add(this.timeStampSettings);
            this.tspAndOcspSettings.Location = new System.Drawing.Point(4, 40);
            this.tspAndOcspSettings.Name = "tspAndOcspSettings";
            this.tspAndOcspSettings.Size = new System.Drawing.Size(417, 292);
            this.tspAndOcspSettings.TabIndex = 2;
            this.tspAndOcspSettings.Text = "Штамп времени и OCSP";
            this.tspAndOcspSettings.UseVisualStyleBackColor = true;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.enableCustomOCSPAddress);
            this.groupBox4.Controls.Add(this.customOCSPAddress);
            this.groupBox4.Controls.Add(this.label11);
            this.groupBox4.Controls.Add(this.label12);
            this.groupBox4.Location = new System.Drawing.Point(3, 115);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(406, 133);
            this.groupBox4.TabIndex = 16;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Настройки сервера OCSP";
            // 
            // enableCustomOCSPAddress
            // 
            this.enableCustomOCSPAddress.AutoSize = true;
            this.enableCustomOCSPAddress.Location = new System.Drawing.Point(9, 65);
            this.enableCustomOCSPAddress.Name = "enableCustomOCSPAddress";
            this.enableCustomOCSPAddress.Size = new System.Drawing.Size(313, 17);
            this.enableCustomOCSPAddress.TabIndex = 18;
            this.enableCustomOCSPAddress.Text = "Включить использование произвольного сервера OCSP";
            this.enableCustomOCSPAddress.UseVisualStyleBackColor = true;
            this.enableCustomOCSPAddress.CheckedChanged += new System.EventHandler(this.enableCustomOCSPAddress_CheckedChanged);
            // 
            // customOCSPAddress
            // 
            this.customOCSPAddress.AllowDrop = true;
            this.customOCSPAddress.Enabled = false;
            this.customOCSPAddress.Location = new System.Drawing.Point(9, 101);
            this.customOCSPAddress.Name = "customOCSPAddress";
            this.customOCSPAddress.Size = new System.Drawing.Size(391, 20);
            this.customOCSPAddress.TabIndex = 0;
            // 
            // label11
            // 
            this.label11.Location = new System.Drawing.Point(6, 16);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(394, 48);
            this.label11.TabIndex = 17;
            this.label11.Text = "Внимание! Рекомендуется использовать эту настройку только для режима отладки! Для работы следует использовать адрес сервера OCSP, указанный в сертификате!";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(6, 85);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(115, 13);
            this.label12.TabIndex = 17;
            this.label12.Text = "Адрес сервера OCSP";
            // 
            // remoteModeSettings
            // 
            this.remoteModeSettings.Controls.Add(this.groupBox3);
            this.remoteModeSettings.Location = new System.Drawing.Point(4, 40);
            this.remoteModeSettings.Name = "remoteModeSettings";
            this.remoteModeSettings.Size = new System.Drawing.Size(417, 292);
            this.remoteModeSettings.TabIndex = 3;
            this.remoteModeSettings.Text = "Режим удаленной проверки подписей";
            this.remoteModeSettings.UseVisualStyleBackColor = true;
            // 
            // ContextMenuHandlerConfiguration
            // 
            this.AcceptButton = this.button4;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button5;
            this.ClientSize = new System.Drawing.Size(438, 396);
            this.Controls.Add(this.settingsControl);
            this.Controls.Add(this.button5);
            this.Controls.Add(this.button4);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ContextMenuHandlerConfiguration";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Настройки";
            this.GotFocus += new System.EventHandler(this.ContextMenuHandlerConfiguration_GotFocus);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.timeStampSettings.ResumeLayout(false);
            this.timeStampSettings.PerformLayout();
            this.settingsControl.ResumeLayout(false);
            this.basicSettings.ResumeLayout(false);
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.comSettings.ResumeLayout(false);
            this.tspAndOcspSettings.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.remoteModeSettings.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.ComboBox logModeComboBox;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.TextBox serviceFilePathTextBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.TextBox PKILogFilePathTextBox;
        private System.Windows.Forms.TextBox cryptoAxLogFilePathTextBox;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox profileFolder;
        private System.Windows.Forms.Button button8;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.TextBox remoteServerAddress;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.CheckBox enableRemoteMode;
        private System.Windows.Forms.Button button4;
        private System.Windows.Forms.Button button5;
        private System.Windows.Forms.Button storeSelection;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.ComboBox resultFolderMode;
        private System.Windows.Forms.GroupBox timeStampSettings;
        private System.Windows.Forms.TextBox timeStampServerAddress;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TabControl settingsControl;
        private System.Windows.Forms.TabPage basicSettings;
        private System.Windows.Forms.TabPage comSettings;
        private System.Windows.Forms.CheckBox enableCustomInitString;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TabPage tspAndOcspSettings;
        private System.Windows.Forms.TabPage remoteModeSettings;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.CheckBox enableCustomOCSPAddress;
        private System.Windows.Forms.TextBox customOCSPAddress;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.TextBox customInitString;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.ComboBox decryptProfileListComboBox;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.ComboBox encryptProfileListComboBox;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.ComboBox signProfileListComboBox;
    }
}
