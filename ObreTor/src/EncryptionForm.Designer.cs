using System;
using System.Collections.Generic;
using System.Windows.Forms;

using EOSPKILib;
using EOSCrypto;
using Scripting;

namespace ObreTor
{
	partial class EncryptionForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EncryptionForm));
			this.EncryptionMaster = new System.Windows.Forms.TabControl();
            this.EncryptionMasterPage1 = new System.Windows.Forms.TabPage();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.profileListComboBox = new System.Windows.Forms.ComboBox();
            this.refreshUserButton = new System.Windows.Forms.Button();
            this.SettingsButton = new System.Windows.Forms.Button();
            this.label18 = new System.Windows.Forms.Label();
            this.selectedUserCertIdTextBox = new System.Windows.Forms.TextBox();
            this.button7 = new System.Windows.Forms.Button();
            this.label6 = new System.Windows.Forms.Label();
            this.userCertificatesTree = new System.Windows.Forms.TreeView();
            this.EncryptionMasterPage2 = new System.Windows.Forms.TabPage();
            this.SettingsButton2 = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.label7 = new System.Windows.Forms.Label();
            this.profileListComboBox3 = new System.Windows.Forms.ComboBox();
            this.label11 = new System.Windows.Forms.Label();
            this.button14 = new System.Windows.Forms.Button();
            this.button15 = new System.Windows.Forms.Button();
            this.base64CheckBox = new System.Windows.Forms.CheckBox();
            this.EncryptionMasterPage3 = new System.Windows.Forms.TabPage();
            this.saveRecepientsToProfileCheckBox = new System.Windows.Forms.CheckBox();
            this.SettingsButton1 = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label4 = new System.Windows.Forms.Label();
            this.profileListComboBox2 = new System.Windows.Forms.ComboBox();
            this.refreshRecepientsButton = new System.Windows.Forms.Button();
            this.button4 = new System.Windows.Forms.Button();
            this.button8 = new System.Windows.Forms.Button();
            this.label15 = new System.Windows.Forms.Label();
            this.selectedRecepientsCertificatesTree = new System.Windows.Forms.TreeView();
            this.button11 = new System.Windows.Forms.Button();
            this.button12 = new System.Windows.Forms.Button();
            this.label10 = new System.Windows.Forms.Label();
            this.recepientCertificatesTree = new System.Windows.Forms.TreeView();
            this.EncryptionMasterPage4 = new System.Windows.Forms.TabPage();
            this.SettingsButton3 = new System.Windows.Forms.Button();
            this.browseResultFileButton = new System.Windows.Forms.Button();
            this.label12 = new System.Windows.Forms.Label();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.label8 = new System.Windows.Forms.Label();
            this.profileListComboBox4 = new System.Windows.Forms.ComboBox();
            this.saveNewProfileCheckBox = new System.Windows.Forms.CheckBox();
            this.button16 = new System.Windows.Forms.Button();
            this.button17 = new System.Windows.Forms.Button();
            this.browseResultFolderButton = new System.Windows.Forms.Button();
            this.encFileFolder = new System.Windows.Forms.TextBox();
            this.encFileName = new System.Windows.Forms.TextBox();
            this.encFileMask = new System.Windows.Forms.TextBox();
            this.label13 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.button3 = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.EncryptionMaster.SuspendLayout();
            this.EncryptionMasterPage1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.EncryptionMasterPage2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.EncryptionMasterPage3.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.EncryptionMasterPage4.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.SuspendLayout();
            // 
            // EncryptionMaster
            // 
            this.EncryptionMaster.Controls.Add(this.EncryptionMasterPage1);
            this.EncryptionMaster.Controls.Add(this.EncryptionMasterPage2);
            this.EncryptionMaster.Controls.Add(this.EncryptionMasterPage3);
            this.EncryptionMaster.Controls.Add(this.EncryptionMasterPage4);
            this.EncryptionMaster.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
            this.EncryptionMaster.Location = new System.Drawing.Point(0, 0);
            this.EncryptionMaster.Name = "EncryptionMaster";
            this.EncryptionMaster.SelectedIndex = 0;
            this.EncryptionMaster.Size = new System.Drawing.Size(594, 437);
            this.EncryptionMaster.Dock = DockStyle.Fill;

            this.EncryptionMaster.TabIndex = 0;
            this.EncryptionMaster.Selected += new System.Windows.Forms.TabControlEventHandler(this.EncryptionMaster_Selected);
            // 
            // EncryptionMasterPage1
            // 
            this.EncryptionMasterPage1.Controls.Add(this.groupBox2);
            this.EncryptionMasterPage1.Controls.Add(this.refreshUserButton);
            this.EncryptionMasterPage1.Controls.Add(this.SettingsButton);
            this.EncryptionMasterPage1.Controls.Add(this.label18);
            this.EncryptionMasterPage1.Controls.Add(this.selectedUserCertIdTextBox);
            this.EncryptionMasterPage1.Controls.Add(this.button7);
            this.EncryptionMasterPage1.Controls.Add(this.label6);
            this.EncryptionMasterPage1.Controls.Add(this.userCertificatesTree);
            this.EncryptionMasterPage1.Location = new System.Drawing.Point(4, 25);
            this.EncryptionMasterPage1.Name = "EncryptionMasterPage1";
            this.EncryptionMasterPage1.Padding = new System.Windows.Forms.Padding(3);
            this.EncryptionMasterPage1.Size = new System.Drawing.Size(586, 408);
            this.EncryptionMasterPage1.TabIndex = 3;
            this.EncryptionMasterPage1.Text = "Выбор сертификата пользователя";
            this.EncryptionMasterPage1.UseVisualStyleBackColor = true;
            this.EncryptionMasterPage1.Enter += new System.EventHandler(this.EncryptionMasterPage1_Enter);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.profileListComboBox);
            this.groupBox2.Location = new System.Drawing.Point(8, 5);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(570, 42);
            this.groupBox2.TabIndex = 41;
            this.groupBox2.TabStop = false;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 16);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(319, 13);
            this.label3.TabIndex = 20;
            this.label3.Text = "Имя выбранного профиля для выполнения данной операции:";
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
            this.refreshUserButton.Location = new System.Drawing.Point(497, 66);
            this.refreshUserButton.Name = "refreshUserButton";
            this.refreshUserButton.Size = new System.Drawing.Size(75, 23);
            this.refreshUserButton.TabIndex = 28;
            this.refreshUserButton.Text = "Обновить";
            this.refreshUserButton.UseVisualStyleBackColor = true;
            this.refreshUserButton.Click += new System.EventHandler(this.refreshUserButton_Click);
            // 
            // SettingsButton
            // 
            this.SettingsButton.Location = new System.Drawing.Point(326, 365);
            this.SettingsButton.Name = "SettingsButton";
            this.SettingsButton.Size = new System.Drawing.Size(120, 30);
            this.SettingsButton.TabIndex = 27;
            this.SettingsButton.Text = "Настройки";
            this.SettingsButton.UseVisualStyleBackColor = true;
            this.SettingsButton.Click += new System.EventHandler(this.SettingsButton_Click);
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point(14, 323);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(223, 13);
            this.label18.TabIndex = 26;
            this.label18.Text = "Идентификатор выбранного сертификата:";
            // 
            // selectedUserCertIdTextBox
            // 
            this.selectedUserCertIdTextBox.Location = new System.Drawing.Point(17, 339);
            this.selectedUserCertIdTextBox.Name = "selectedUserCertIdTextBox";
            this.selectedUserCertIdTextBox.ReadOnly = true;
            this.selectedUserCertIdTextBox.Size = new System.Drawing.Size(555, 20);
            this.selectedUserCertIdTextBox.TabIndex = 25;
            this.selectedUserCertIdTextBox.TabStop = false;
            // 
            // button7
            // 
            this.button7.Location = new System.Drawing.Point(452, 365);
            this.button7.Name = "button7";
            this.button7.Size = new System.Drawing.Size(120, 30);
            this.button7.TabIndex = 10;
            this.button7.Text = "Далее";
            this.button7.UseVisualStyleBackColor = true;
            this.button7.Click += new System.EventHandler(this.button7_Click);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(14, 50);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(291, 13);
            this.label6.TabIndex = 9;
            this.label6.Text = "Список доступных сертификатов в данных хранилищах:";
            // 
            // userCertificatesTree
            // 
            this.userCertificatesTree.Location = new System.Drawing.Point(17, 66);
            this.userCertificatesTree.Name = "userCertificatesTree";
            this.userCertificatesTree.Size = new System.Drawing.Size(555, 244);
            this.userCertificatesTree.TabIndex = 8;
            this.userCertificatesTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.userCertificatesTree_AfterSelect);
            this.userCertificatesTree.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.userCertificatesTree_NodeMouseClick);
            // 
            // EncryptionMasterPage2
            // 
            this.EncryptionMasterPage2.Controls.Add(this.SettingsButton2);
            this.EncryptionMasterPage2.Controls.Add(this.groupBox3);
            this.EncryptionMasterPage2.Controls.Add(this.label11);
            this.EncryptionMasterPage2.Controls.Add(this.button14);
            this.EncryptionMasterPage2.Controls.Add(this.button15);
            this.EncryptionMasterPage2.Controls.Add(this.base64CheckBox);
            this.EncryptionMasterPage2.Location = new System.Drawing.Point(4, 25);
            this.EncryptionMasterPage2.Name = "EncryptionMasterPage2";
            this.EncryptionMasterPage2.Size = new System.Drawing.Size(586, 408);
            this.EncryptionMasterPage2.TabIndex = 6;
            this.EncryptionMasterPage2.Text = "Выбор формата зашифрованного файла";
            this.EncryptionMasterPage2.UseVisualStyleBackColor = true;
            // 
            // SettingsButton2
            // 
            this.SettingsButton2.Location = new System.Drawing.Point(326, 365);
            this.SettingsButton2.Name = "SettingsButton2";
            this.SettingsButton2.Size = new System.Drawing.Size(120, 30);
            this.SettingsButton2.TabIndex = 43;
            this.SettingsButton2.Text = "Настройки";
            this.SettingsButton2.UseVisualStyleBackColor = true;
            this.SettingsButton2.Click += new System.EventHandler(this.SettingsButton_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.label7);
            this.groupBox3.Controls.Add(this.profileListComboBox3);
            this.groupBox3.Location = new System.Drawing.Point(8, 5);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(570, 42);
            this.groupBox3.TabIndex = 41;
            this.groupBox3.TabStop = false;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(6, 16);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(319, 13);
            this.label7.TabIndex = 20;
            this.label7.Text = "Имя выбранного профиля для выполнения данной операции:";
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
            // label11
            // 
            this.label11.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label11.Location = new System.Drawing.Point(14, 94);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(558, 45);
            this.label11.TabIndex = 17;
            this.label11.Text = resources.GetString("label11.Text");
            // 
            // button14
            // 
            this.button14.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.button14.Location = new System.Drawing.Point(17, 365);
            this.button14.Name = "button14";
            this.button14.Size = new System.Drawing.Size(120, 30);
            this.button14.TabIndex = 16;
            this.button14.Text = "Назад";
            this.button14.UseVisualStyleBackColor = true;
            this.button14.Click += new System.EventHandler(this.button14_Click);
            // 
            // button15
            // 
            this.button15.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.button15.Location = new System.Drawing.Point(452, 365);
            this.button15.Name = "button15";
            this.button15.Size = new System.Drawing.Size(120, 30);
            this.button15.TabIndex = 15;
            this.button15.Text = "Далее";
            this.button15.UseVisualStyleBackColor = true;
            this.button15.Click += new System.EventHandler(this.button15_Click);
            // 
            // base64CheckBox
            // 
            this.base64CheckBox.AutoSize = true;
            this.base64CheckBox.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.base64CheckBox.Location = new System.Drawing.Point(17, 74);
            this.base64CheckBox.Name = "base64CheckBox";
            this.base64CheckBox.Size = new System.Drawing.Size(294, 17);
            this.base64CheckBox.TabIndex = 3;
            this.base64CheckBox.Text = "Сохранить зашифрованный файл в формате Base 64";
            this.base64CheckBox.UseVisualStyleBackColor = true;
            // 
            // EncryptionMasterPage3
            // 
            this.EncryptionMasterPage3.Controls.Add(this.saveRecepientsToProfileCheckBox);
            this.EncryptionMasterPage3.Controls.Add(this.SettingsButton1);
            this.EncryptionMasterPage3.Controls.Add(this.groupBox1);
            this.EncryptionMasterPage3.Controls.Add(this.refreshRecepientsButton);
            this.EncryptionMasterPage3.Controls.Add(this.button4);
            this.EncryptionMasterPage3.Controls.Add(this.button8);
            this.EncryptionMasterPage3.Controls.Add(this.label15);
            this.EncryptionMasterPage3.Controls.Add(this.selectedRecepientsCertificatesTree);
            this.EncryptionMasterPage3.Controls.Add(this.button11);
            this.EncryptionMasterPage3.Controls.Add(this.button12);
            this.EncryptionMasterPage3.Controls.Add(this.label10);
            this.EncryptionMasterPage3.Controls.Add(this.recepientCertificatesTree);
            this.EncryptionMasterPage3.Location = new System.Drawing.Point(4, 25);
            this.EncryptionMasterPage3.Name = "EncryptionMasterPage3";
            this.EncryptionMasterPage3.Padding = new System.Windows.Forms.Padding(3);
            this.EncryptionMasterPage3.Size = new System.Drawing.Size(586, 408);
            this.EncryptionMasterPage3.TabIndex = 5;
            this.EncryptionMasterPage3.Text = "Выбор сертификатов получателей";
            this.EncryptionMasterPage3.UseVisualStyleBackColor = true;
            this.EncryptionMasterPage3.Enter += new System.EventHandler(this.EncryptionMasterPage3_Enter);
            // 
            // saveRecepientsToProfileCheckBox
            // 
            this.saveRecepientsToProfileCheckBox.AutoSize = true;
            this.saveRecepientsToProfileCheckBox.Checked = true;
            this.saveRecepientsToProfileCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.saveRecepientsToProfileCheckBox.Location = new System.Drawing.Point(17, 342);
            this.saveRecepientsToProfileCheckBox.Name = "saveRecepientsToProfileCheckBox";
            this.saveRecepientsToProfileCheckBox.Size = new System.Drawing.Size(240, 17);
            this.saveRecepientsToProfileCheckBox.TabIndex = 43;
            this.saveRecepientsToProfileCheckBox.Text = "Сохранить список получателей в профиле";
            this.saveRecepientsToProfileCheckBox.UseVisualStyleBackColor = true;
            this.saveRecepientsToProfileCheckBox.CheckedChanged += new System.EventHandler(this.saveRecepientsToProfileCheckBox_CheckedChanged);
            // 
            // SettingsButton1
            // 
            this.SettingsButton1.Location = new System.Drawing.Point(326, 365);
            this.SettingsButton1.Name = "SettingsButton1";
            this.SettingsButton1.Size = new System.Drawing.Size(120, 30);
            this.SettingsButton1.TabIndex = 42;
            this.SettingsButton1.Text = "Настройки";
            this.SettingsButton1.UseVisualStyleBackColor = true;
            this.SettingsButton1.Click += new System.EventHandler(this.SettingsButton_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.profileListComboBox2);
            this.groupBox1.Location = new System.Drawing.Point(8, 5);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(570, 42);
            this.groupBox1.TabIndex = 41;
            this.groupBox1.TabStop = false;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 16);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(292, 13);
            this.label4.TabIndex = 20;
            this.label4.Text = "Выбранный профиль для выполнения данной операции:";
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
            // refreshRecepientsButton
            // 
            this.refreshRecepientsButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.refreshRecepientsButton.Location = new System.Drawing.Point(262, 66);
            this.refreshRecepientsButton.Name = "refreshRecepientsButton";
            this.refreshRecepientsButton.Size = new System.Drawing.Size(65, 23);
            this.refreshRecepientsButton.TabIndex = 29;
            this.refreshRecepientsButton.Text = "Обновить";
            this.refreshRecepientsButton.UseVisualStyleBackColor = true;
            this.refreshRecepientsButton.Click += new System.EventHandler(this.refreshRecepientsButton_Click);
            // 
            // button4
            // 
            this.button4.Location = new System.Drawing.Point(273, 220);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(43, 30);
            this.button4.TabIndex = 19;
            this.button4.Text = "<<";
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new System.EventHandler(this.button4_Click);
            // 
            // button8
            // 
            this.button8.Location = new System.Drawing.Point(273, 150);
            this.button8.Name = "button8";
            this.button8.Size = new System.Drawing.Size(43, 30);
            this.button8.TabIndex = 18;
            this.button8.Text = ">>";
            this.button8.UseVisualStyleBackColor = true;
            this.button8.Click += new System.EventHandler(this.button8_Click);
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(324, 50);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(248, 13);
            this.label15.TabIndex = 17;
            this.label15.Text = "Список выбранных сертификатов получателей:\r\n";
            // 
            // selectedRecepientsCertificatesTree
            // 
            this.selectedRecepientsCertificatesTree.Location = new System.Drawing.Point(327, 66);
            this.selectedRecepientsCertificatesTree.Name = "selectedRecepientsCertificatesTree";
            this.selectedRecepientsCertificatesTree.Size = new System.Drawing.Size(245, 270);
            this.selectedRecepientsCertificatesTree.TabIndex = 16;
            this.selectedRecepientsCertificatesTree.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.selectedRecepientsCertificatesTree_NodeMouseClick);
            // 
            // button11
            // 
            this.button11.Location = new System.Drawing.Point(17, 365);
            this.button11.Name = "button11";
            this.button11.Size = new System.Drawing.Size(120, 30);
            this.button11.TabIndex = 14;
            this.button11.Text = "Назад";
            this.button11.UseVisualStyleBackColor = true;
            this.button11.Click += new System.EventHandler(this.button11_Click);
            // 
            // button12
            // 
            this.button12.Location = new System.Drawing.Point(452, 365);
            this.button12.Name = "button12";
            this.button12.Size = new System.Drawing.Size(120, 30);
            this.button12.TabIndex = 10;
            this.button12.Text = "Далее";
            this.button12.UseVisualStyleBackColor = true;
            this.button12.Click += new System.EventHandler(this.button12_Click);
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(14, 50);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(244, 13);
            this.label10.TabIndex = 9;
            this.label10.Text = "Список доступных сертификатов получателей:";
            // 
            // recepientCertificatesTree
            // 
            this.recepientCertificatesTree.Location = new System.Drawing.Point(17, 66);
            this.recepientCertificatesTree.Name = "recepientCertificatesTree";
            this.recepientCertificatesTree.Size = new System.Drawing.Size(245, 270);
            this.recepientCertificatesTree.TabIndex = 8;
            this.recepientCertificatesTree.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.recepientCertificatesTree_NodeMouseClick);
            // 
            // EncryptionMasterPage4
            // 
            this.EncryptionMasterPage4.Controls.Add(this.SettingsButton3);
            this.EncryptionMasterPage4.Controls.Add(this.browseResultFileButton);
            this.EncryptionMasterPage4.Controls.Add(this.label12);
            this.EncryptionMasterPage4.Controls.Add(this.groupBox4);
            this.EncryptionMasterPage4.Controls.Add(this.saveNewProfileCheckBox);
            this.EncryptionMasterPage4.Controls.Add(this.button16);
            this.EncryptionMasterPage4.Controls.Add(this.button17);
            this.EncryptionMasterPage4.Controls.Add(this.browseResultFolderButton);
            this.EncryptionMasterPage4.Controls.Add(this.encFileFolder);
            this.EncryptionMasterPage4.Controls.Add(this.encFileName);
            this.EncryptionMasterPage4.Controls.Add(this.encFileMask);
            this.EncryptionMasterPage4.Controls.Add(this.label13);
            this.EncryptionMasterPage4.Controls.Add(this.label14);
            this.EncryptionMasterPage4.Location = new System.Drawing.Point(4, 25);
            this.EncryptionMasterPage4.Name = "EncryptionMasterPage4";
            this.EncryptionMasterPage4.Size = new System.Drawing.Size(586, 408);
            this.EncryptionMasterPage4.TabIndex = 7;
            this.EncryptionMasterPage4.Text = "Выбор имени зашифрованного файла";
            this.EncryptionMasterPage4.UseVisualStyleBackColor = true;
            // 
            // SettingsButton3
            // 
            this.SettingsButton3.Location = new System.Drawing.Point(326, 365);
            this.SettingsButton3.Name = "SettingsButton3";
            this.SettingsButton3.Size = new System.Drawing.Size(120, 30);
            this.SettingsButton3.TabIndex = 43;
            this.SettingsButton3.Text = "Настройки";
            this.SettingsButton3.UseVisualStyleBackColor = true;
            this.SettingsButton3.Click += new System.EventHandler(this.SettingsButton_Click);
            // 
            // browseResultFileButton
            // 
            this.browseResultFileButton.Location = new System.Drawing.Point(459, 129);
            this.browseResultFileButton.Name = "browseResultFileButton";
            this.browseResultFileButton.Size = new System.Drawing.Size(113, 20);
            this.browseResultFileButton.TabIndex = 42;
            this.browseResultFileButton.Text = "Выбрать...";
            this.browseResultFileButton.UseVisualStyleBackColor = true;
            this.browseResultFileButton.Click += new System.EventHandler(this.browseResultFile_Click);
            // 
            // label12
            // 
            this.label12.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label12.Location = new System.Drawing.Point(14, 166);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(520, 19);
            this.label12.TabIndex = 21;
            this.label12.Text = "Папка для сохранения полученного зашифрованного файла:";
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.label8);
            this.groupBox4.Controls.Add(this.profileListComboBox4);
            this.groupBox4.Location = new System.Drawing.Point(8, 5);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(570, 42);
            this.groupBox4.TabIndex = 41;
            this.groupBox4.TabStop = false;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(6, 16);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(319, 13);
            this.label8.TabIndex = 20;
            this.label8.Text = "Имя выбранного профиля для выполнения данной операции:";
            // 
            // profileListComboBox4
            // 
            this.profileListComboBox4.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.profileListComboBox4.FormattingEnabled = true;
            this.profileListComboBox4.Items.AddRange(new object[] {
            "новый профиль"});
            this.profileListComboBox4.Location = new System.Drawing.Point(331, 13);
            this.profileListComboBox4.Name = "profileListComboBox4";
            this.profileListComboBox4.Size = new System.Drawing.Size(233, 21);
            this.profileListComboBox4.TabIndex = 19;
            this.profileListComboBox4.SelectedIndexChanged += new System.EventHandler(this.profileListComboBox4_SelectedIndexChanged);
            // 
            // saveNewProfileCheckBox
            // 
            this.saveNewProfileCheckBox.AutoSize = true;
            this.saveNewProfileCheckBox.Location = new System.Drawing.Point(17, 342);
            this.saveNewProfileCheckBox.Name = "saveNewProfileCheckBox";
            this.saveNewProfileCheckBox.Size = new System.Drawing.Size(226, 17);
            this.saveNewProfileCheckBox.TabIndex = 35;
            this.saveNewProfileCheckBox.Text = "Сохранить настройки в новом профиле";
            this.saveNewProfileCheckBox.UseVisualStyleBackColor = true;
            this.saveNewProfileCheckBox.Visible = false;
            // 
            // button16
            // 
            this.button16.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.button16.Location = new System.Drawing.Point(17, 365);
            this.button16.Name = "button16";
            this.button16.Size = new System.Drawing.Size(120, 30);
            this.button16.TabIndex = 17;
            this.button16.Text = "Назад";
            this.button16.UseVisualStyleBackColor = true;
            this.button16.Click += new System.EventHandler(this.button16_Click);
            // 
            // button17
            // 
            this.button17.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.button17.Location = new System.Drawing.Point(452, 365);
            this.button17.Name = "button17";
            this.button17.Size = new System.Drawing.Size(120, 30);
            this.button17.TabIndex = 16;
            this.button17.Text = "Готово";
            this.button17.UseVisualStyleBackColor = true;
            this.button17.Click += new System.EventHandler(this.button17_Click);
            // 
            // browseResultFolderButton
            // 
            this.browseResultFolderButton.Location = new System.Drawing.Point(459, 187);
            this.browseResultFolderButton.Name = "browseResultFolderButton";
            this.browseResultFolderButton.Size = new System.Drawing.Size(113, 20);
            this.browseResultFolderButton.TabIndex = 7;
            this.browseResultFolderButton.Text = "Обзор...";
            this.browseResultFolderButton.UseVisualStyleBackColor = true;
            this.browseResultFolderButton.Click += new System.EventHandler(this.browseResultFolderButton_Click);
            // 
            // encFileFolder
            // 
            this.encFileFolder.Location = new System.Drawing.Point(17, 187);
            this.encFileFolder.Name = "encFileFolder";
            this.encFileFolder.Size = new System.Drawing.Size(427, 20);
            this.encFileFolder.TabIndex = 6;
            this.encFileFolder.Click += new System.EventHandler(this.encFileFolder_Click);
            // 
            // encFileName
            // 
            this.encFileName.Location = new System.Drawing.Point(17, 130);
            this.encFileName.Name = "encFileName";
            this.encFileName.Size = new System.Drawing.Size(427, 20);
            this.encFileName.TabIndex = 5;
            // 
            // encFileMask
            // 
            this.encFileMask.Location = new System.Drawing.Point(236, 57);
            this.encFileMask.Name = "encFileMask";
            this.encFileMask.Size = new System.Drawing.Size(140, 20);
            this.encFileMask.TabIndex = 4;
            this.encFileMask.TextChanged += new System.EventHandler(this.encFileMask_TextChanged);
            // 
            // label13
            // 
            this.label13.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label13.Location = new System.Drawing.Point(14, 96);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(520, 30);
            this.label13.TabIndex = 2;
            this.label13.Text = "Имя файла для сохранения зашифрованных данных (по-умолчанию - имя исходного файла" +
                " с добавлением выбранного расширения):";
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(14, 60);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(198, 13);
            this.label14.TabIndex = 0;
            this.label14.Text = "Расширение зашифрованного файла:";
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(438, 35);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(117, 23);
            this.button3.TabIndex = 5;
            this.button3.Text = "Искать хранилища";
            this.button3.UseVisualStyleBackColor = true;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(435, 365);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(120, 30);
            this.button1.TabIndex = 4;
            this.button1.Text = "Далее";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // treeView1
            // 
            this.treeView1.LineColor = System.Drawing.Color.Empty;
            this.treeView1.Location = new System.Drawing.Point(35, 80);
            this.treeView1.Name = "treeView1";
            this.treeView1.Size = new System.Drawing.Size(520, 277);
            this.treeView1.TabIndex = 2;
            // 
            // textBox1
            // 
            this.textBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.textBox1.Location = new System.Drawing.Point(35, 37);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(397, 20);
            this.textBox1.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(35, 65);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(255, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Список доступных хранилищ по данному адресу:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(35, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(458, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Введите адрес для поиска доступных хранилищ (по умолчанию - локальные хранилища)" +
                ":";
            // 
            // EncryptionForm
            // 
            this.AcceptButton = this.button12;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(594, 437);
            this.Controls.Add(this.EncryptionMaster);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(600, 465);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(600, 465);
            this.Name = "EncryptionForm";
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Мастер шифрования файлов";
            this.GotFocus += new EventHandler(EncryptionForm_GotFocus);
            this.EncryptionMaster.ResumeLayout(false);
            this.EncryptionMasterPage1.ResumeLayout(false);
            this.EncryptionMasterPage1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.EncryptionMasterPage2.ResumeLayout(false);
            this.EncryptionMasterPage2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.EncryptionMasterPage3.ResumeLayout(false);
            this.EncryptionMasterPage3.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.EncryptionMasterPage4.ResumeLayout(false);
            this.EncryptionMasterPage4.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.ResumeLayout(false);
		}

		#endregion

		private TabControl EncryptionMaster;
		private Button button3;
		private Button button1;
		private TreeView treeView1;
		private TextBox textBox1;
		private Label label2;
		private Label label1;
		private TabPage EncryptionMasterPage1;
		private Button button7;
		private Label label6;
		private TreeView userCertificatesTree;
		private TabPage EncryptionMasterPage3;
		private Button button11;
		private Button button12;
		private Label label10;
		private TreeView recepientCertificatesTree;
		private TabPage EncryptionMasterPage2;
		private Label label11;
		private Button button14;
		private Button button15;
		private CheckBox base64CheckBox;
		private TabPage EncryptionMasterPage4;
		private Button button16;
		private Button button17;
		private Button browseResultFolderButton;
		private TextBox encFileFolder;
		private TextBox encFileName;
		private TextBox encFileMask;
		private Label label13;
		private Label label14;
		private TreeView selectedRecepientsCertificatesTree;
		private Label label18;
		private TextBox selectedUserCertIdTextBox;
		private Label label15;
		private CheckBox saveNewProfileCheckBox;
		private Button button8;
		private Button button4;
		private Button SettingsButton;
		private Button refreshUserButton;
		private Button refreshRecepientsButton;
		private GroupBox groupBox2;
		private Label label3;
		private ComboBox profileListComboBox;
		private GroupBox groupBox1;
		private Label label4;
		private ComboBox profileListComboBox2;
		private GroupBox groupBox3;
		private Label label7;
		private ComboBox profileListComboBox3;
		private GroupBox groupBox4;
		private Label label8;
		private ComboBox profileListComboBox4;
		private Label label12;
		private Button browseResultFileButton;
		private Button SettingsButton1;
		private Button SettingsButton2;
		private Button SettingsButton3;
		private CheckBox saveRecepientsToProfileCheckBox;
	}
}
