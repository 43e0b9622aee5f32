namespace ObreTor
{
    partial class AddStoreToCollectionForm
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
            this.fullStoreAddresTextBox = new System.Windows.Forms.TextBox();
            this.storeAddressTextBox = new System.Windows.Forms.TextBox();
            this.storeLocationComboBox = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.storeSearchButton = new System.Windows.Forms.Button();
            this.storeTreeView = new System.Windows.Forms.TreeView();
            this.addButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            System.Windows.Forms.Label label4 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label6 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(12, 309);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(298, 13);
            label4.TabIndex = 30;
            label4.Text = "Полный адрес выбранного в данный момент хранилища:";
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new System.Drawing.Point(9, 71);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(255, 13);
            label6.TabIndex = 26;
            label6.Text = "Список доступных хранилищ по данному адресу:";
            // 
            // fullStoreAddresTextBox
            // 
            this.fullStoreAddresTextBox.Location = new System.Drawing.Point(12, 325);
            this.fullStoreAddresTextBox.Name = "fullStoreAddresTextBox";
            this.fullStoreAddresTextBox.ReadOnly = true;
            this.fullStoreAddresTextBox.Size = new System.Drawing.Size(520, 20);
            this.fullStoreAddresTextBox.TabIndex = 29;
            this.fullStoreAddresTextBox.TabStop = false;
            // 
            // storeAddressTextBox
            // 
            this.storeAddressTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.storeAddressTextBox.Location = new System.Drawing.Point(12, 45);
            this.storeAddressTextBox.Name = "storeAddressTextBox";
            this.storeAddressTextBox.Size = new System.Drawing.Size(373, 20);
            this.storeAddressTextBox.TabIndex = 23;
            this.storeAddressTextBox.Click += new System.EventHandler(this.storeAddressTextBox_Click);
            this.storeAddressTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.storeAddressTextBox_KeyPress);
            // 
            // storeLocationComboBox
            // 
            this.storeLocationComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.storeLocationComboBox.FormattingEnabled = true;
            this.storeLocationComboBox.Items.AddRange(new object[] {
            "учетная запись пользователя",
            "учетная запись компьютера",
            "учетная запись службы",
            "удаленный сервер"});
            this.storeLocationComboBox.Location = new System.Drawing.Point(289, 8);
            this.storeLocationComboBox.Name = "storeLocationComboBox";
            this.storeLocationComboBox.Size = new System.Drawing.Size(243, 21);
            this.storeLocationComboBox.TabIndex = 28;
            this.storeLocationComboBox.SelectedIndexChanged += new System.EventHandler(this.storeLocationComboBox_SelectedIndexChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(12, 11);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(271, 13);
            this.label5.TabIndex = 27;
            this.label5.Text = "Выберите расположение хранилища сертификатов:";
            // 
            // storeSearchButton
            // 
            this.storeSearchButton.Location = new System.Drawing.Point(415, 43);
            this.storeSearchButton.Name = "storeSearchButton";
            this.storeSearchButton.Size = new System.Drawing.Size(117, 23);
            this.storeSearchButton.TabIndex = 24;
            this.storeSearchButton.Text = "Искать хранилища";
            this.storeSearchButton.UseVisualStyleBackColor = true;
            this.storeSearchButton.Click += new System.EventHandler(this.storeSearchButton_Click);
            // 
            // storeTreeView
            // 
            this.storeTreeView.Location = new System.Drawing.Point(12, 86);
            this.storeTreeView.Name = "storeTreeView";
            this.storeTreeView.Size = new System.Drawing.Size(520, 215);
            this.storeTreeView.TabIndex = 25;
            this.storeTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.storeTreeView_AfterSelect);
            // 
            // addButton
            // 
            this.addButton.Location = new System.Drawing.Point(412, 360);
            this.addButton.Name = "addButton";
            this.addButton.Size = new System.Drawing.Size(120, 30);
            this.addButton.TabIndex = 31;
            this.addButton.Text = "Добавить";
            this.addButton.UseVisualStyleBackColor = true;
            this.addButton.Click += new System.EventHandler(this.addButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(15, 360);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(120, 30);
            this.cancelButton.TabIndex = 31;
            this.cancelButton.Text = "Отмена";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // AddStoreToCollectionForm
            // 
            this.AcceptButton = this.addButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(544, 402);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.addButton);
            this.Controls.Add(label4);
            this.Controls.Add(this.fullStoreAddresTextBox);
            this.Controls.Add(this.storeAddressTextBox);
            this.Controls.Add(this.storeLocationComboBox);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.storeSearchButton);
            this.Controls.Add(label6);
            this.Controls.Add(this.storeTreeView);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddStoreToCollectionForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Добавить хранилище в коллекцию";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TextBox fullStoreAddresTextBox;
        private System.Windows.Forms.TextBox storeAddressTextBox;
        private System.Windows.Forms.ComboBox storeLocationComboBox;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button storeSearchButton;
        private System.Windows.Forms.TreeView storeTreeView;
        private System.Windows.Forms.Button addButton;
        private System.Windows.Forms.Button cancelButton;
    }
}
