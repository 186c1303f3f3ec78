namespace IXVEVO.Fms.Proxy.UI
{
    public partial class JetAdminCloudConnectorForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.GroupBox informationGroupBox;
        private System.Windows.Forms.Label notesLabel;
        private System.Windows.Forms.GroupBox contactGroupBox;
        private System.Windows.Forms.Label contactFirstNameLabel;
        private System.Windows.Forms.TextBox contactPhoneTextBox;
        private System.Windows.Forms.TextBox contactFirstNameTextBox;
        private System.Windows.Forms.Label contactPhoneLabel;
        private System.Windows.Forms.Label contactEmailLabel;
        private System.Windows.Forms.TextBox contactEmailTextBox;
        private System.Windows.Forms.TextBox notesTextBox;
        private System.Windows.Forms.TextBox registrationTextBox;
        private System.Windows.Forms.Label registrationLabel;
        private System.Windows.Forms.GroupBox webProxyGroupBox;
        private System.Windows.Forms.Label titleLabel;
        private System.Windows.Forms.GroupBox proxyUserSettingGroupBox;
        private System.Windows.Forms.CheckBox useProxyCredsCheckBox;
        private System.Windows.Forms.Label useProxyCredsUserLabel;
        private System.Windows.Forms.TextBox useProxyCredsUserTextBox;
        private System.Windows.Forms.Label useProxyCredsPasswordLabel;
        private System.Windows.Forms.TextBox useProxyCredsPasswordTextBox;
        private System.Windows.Forms.GroupBox proxyAddressSettingGroupBox;
        private System.Windows.Forms.Label userDefinedProxyPortLabel;
        private System.Windows.Forms.TextBox userDefinedProxyPortTextBox;
        private System.Windows.Forms.Label userDefinedProxyAddressLabel;
        private System.Windows.Forms.TextBox userDefinedProxyAddressTextBox;
        private System.Windows.Forms.RadioButton userDefinedProxySettingRadioButton;
        private System.Windows.Forms.RadioButton useDefaultProxySettingRadioButton;
        private System.Windows.Forms.Button applyButton;
        private System.Windows.Forms.TextBox contactLastNameTextBox;
        private System.Windows.Forms.Label contactLastNameLabel;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel statusText;
        private System.Windows.Forms.LinkLabel PersonalDataRightsNotice;
        private System.Windows.Forms.LinkLabel PrivacyStatement;
        private System.Windows.Forms.Label CloudConnectorVersion;
        private System.Windows.Forms.Button troubleshootConnectorButton;
        private System.Windows.Forms.Label InfoStatement;
        private System.Windows.Forms.Panel panel1;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(JetAdminCloudConnectorForm));
            this.informationGroupBox = new System.Windows.Forms.GroupBox();
            this.notesLabel = new System.Windows.Forms.Label();
            this.contactGroupBox = new System.Windows.Forms.GroupBox();
            this.InfoStatement = new System.Windows.Forms.Label();
            this.contactLastNameTextBox = new System.Windows.Forms.TextBox();
            this.contactLastNameLabel = new System.Windows.Forms.Label();
            this.contactFirstNameLabel = new System.Windows.Forms.Label();
            this.contactPhoneTextBox = new System.Windows.Forms.TextBox();
            this.contactFirstNameTextBox = new System.Windows.Forms.TextBox();
            this.contactPhoneLabel = new System.Windows.Forms.Label();
            this.contactEmailLabel = new System.Windows.Forms.Label();
            this.contactEmailTextBox = new System.Windows.Forms.TextBox();
            this.notesTextBox = new System.Windows.Forms.TextBox();
            this.registrationTextBox = new System.Windows.Forms.TextBox();
            this.registrationLabel = new System.Windows.Forms.Label();
            this.webProxyGroupBox = new System.Windows.Forms.GroupBox();
            this.proxyUserSettingGroupBox = new System.Windows.Forms.GroupBox();
            this.useProxyCredsCheckBox = new System.Windows.Forms.CheckBox();
            this.useProxyCredsUserLabel = new System.Windows.Forms.Label();
            this.useProxyCredsUserTextBox = new System.Windows.Forms.TextBox();
            this.useProxyCredsPasswordLabel = new System.Windows.Forms.Label();
            this.useProxyCredsPasswordTextBox = new System.Windows.Forms.TextBox();
            this.proxyAddressSettingGroupBox = new System.Windows.Forms.GroupBox();
            this.userDefinedProxyAddressTextBox = new System.Windows.Forms.TextBox();
            this.userDefinedProxyPortTextBox = new System.Windows.Forms.TextBox();
            this.userDefinedProxyPortLabel = new System.Windows.Forms.Label();
            this.userDefinedProxyAddressLabel = new System.Windows.Forms.Label();
            this.userDefinedProxySettingRadioButton = new System.Windows.Forms.RadioButton();
            this.useDefaultProxySettingRadioButton = new System.Windows.Forms.RadioButton();
            this.titleLabel = new System.Windows.Forms.Label();
            this.applyButton = new System.Windows.Forms.Button();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.statusText = new System.Windows.Forms.ToolStripStatusLabel();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.PrivacyStatement = new System.Windows.Forms.LinkLabel();
            this.PersonalDataRightsNotice = new System.Windows.Forms.LinkLabel();
            this.CloudConnectorVersion = new System.Windows.Forms.Label();
            this.troubleshootConnectorButton = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.informationGroupBox.SuspendLayout();
            this.contactGroupBox.SuspendLayout();
            this.webProxyGroupBox.SuspendLayout();
            this.proxyUserSettingGroupBox.SuspendLayout();
            this.proxyAddressSettingGroupBox.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)this.errorProvider).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // informationGroupBox
            // 
            resources.ApplyResources(this.informationGroupBox, "informationGroupBox");
            this.informationGroupBox.Controls.Add(this.notesLabel);
            this.informationGroupBox.Controls.Add(this.contactGroupBox);
            this.informationGroupBox.Controls.Add(this.notesTextBox);
            this.informationGroupBox.Controls.Add(this.registrationTextBox);
            this.informationGroupBox.Controls.Add(this.registrationLabel);
            this.informationGroupBox.Name = "informationGroupBox";
            this.informationGroupBox.TabStop = false;
            // 
            // notesLabel
            // 
            resources.ApplyResources(this.notesLabel, "notesLabel");
            this.notesLabel.Name = "notesLabel";
            // 
            // contactGroupBox
            // 
            resources.ApplyResources(this.contactGroupBox, "contactGroupBox");
            this.contactGroupBox.Controls.Add(this.InfoStatement);
            this.contactGroupBox.Controls.Add(this.contactLastNameTextBox);
            this.contactGroupBox.Controls.Add(this.contactLastNameLabel);
            this.contactGroupBox.Controls.Add(this.contactFirstNameLabel);
            this.contactGroupBox.Controls.Add(this.contactPhoneTextBox);
            this.contactGroupBox.Controls.Add(this.contactFirstNameTextBox);
            this.contactGroupBox.Controls.Add(this.contactPhoneLabel);
            this.contactGroupBox.Controls.Add(this.contactEmailLabel);
            this.contactGroupBox.Controls.Add(this.contactEmailTextBox);
            this.contactGroupBox.Name = "contactGroupBox";
            this.contactGroupBox.TabStop = false;
            // 
            // InfoStatement
            // 
            resources.ApplyResources(this.InfoStatement, "InfoStatement");
            this.InfoStatement.Name = "InfoStatement";
            // 
            // contactLastNameTextBox
            // 
            resources.ApplyResources(this.contactLastNameTextBox, "contactLastNameTextBox");
            this.contactLastNameTextBox.Name = "contactLastNameTextBox";
            // 
            // contactLastNameLabel
            // 
            resources.ApplyResources(this.contactLastNameLabel, "contactLastNameLabel");
            this.contactLastNameLabel.Name = "contactLastNameLabel";
            // 
            // contactFirstNameLabel
            // 
            resources.ApplyResources(this.contactFirstNameLabel, "contactFirstNameLabel");
            this.contactFirstNameLabel.Name = "contactFirstNameLabel";
            // 
            // contactPhoneTextBox
            // 
            resources.ApplyResources(this.contactPhoneTextBox, "contactPhoneTextBox");
            this.contactPhoneTextBox.Name = "contactPhoneTextBox";
            // 
            // contactFirstNameTextBox
            // 
            resources.ApplyResources(this.contactFirstNameTextBox, "contactFirstNameTextBox");
            this.contactFirstNameTextBox.Name = "contactFirstNameTextBox";
            // 
            // contactPhoneLabel
            // 
            resources.ApplyResources(this.contactPhoneLabel, "contactPhoneLabel");
            this.contactPhoneLabel.Name = "contactPhoneLabel";
            // 
            // contactEmailLabel
            // 
            resources.ApplyResources(this.contactEmailLabel, "contactEmailLabel");
            this.contactEmailLabel.Name = "contactEmailLabel";
            // 
            // contactEmailTextBox
            // 
            resources.ApplyResources(this.contactEmailTextBox, "contactEmailTextBox");
            this.contactEmailTextBox.Name = "contactEmailTextBox";
            // 
            // notesTextBox
            // 
            resources.ApplyResources(this.notesTextBox, "notesTextBox");
            this.notesTextBox.Name = "notesTextBox";
            // 
            // registrationTextBox
            // 
            resources.ApplyResources(this.registrationTextBox, "registrationTextBox");
            this.registrationTextBox.Name = "registrationTextBox";
            // 
            // registrationLabel
            // 
            resources.ApplyResources(this.registrationLabel, "registrationLabel");
            this.registrationLabel.Name = "registrationLabel";
            // 
            // webProxyGroupBox
            // 
            resources.ApplyResources(this.webProxyGroupBox, "webProxyGroupBox");
            this.webProxyGroupBox.Controls.Add(this.proxyUserSettingGroupBox);
            this.webProxyGroupBox.Controls.Add(this.proxyAddressSettingGroupBox);
            this.webProxyGroupBox.Name = "webProxyGroupBox";
            this.webProxyGroupBox.TabStop = false;
            // 
            // proxyUserSettingGroupBox
            // 
            resources.ApplyResources(this.proxyUserSettingGroupBox, "proxyUserSettingGroupBox");
            this.proxyUserSettingGroupBox.Controls.Add(this.useProxyCredsCheckBox);
            this.proxyUserSettingGroupBox.Controls.Add(this.useProxyCredsUserLabel);
            this.proxyUserSettingGroupBox.Controls.Add(this.useProxyCredsUserTextBox);
            this.proxyUserSettingGroupBox.Controls.Add(this.useProxyCredsPasswordLabel);
            this.proxyUserSettingGroupBox.Controls.Add(this.useProxyCredsPasswordTextBox);
            this.proxyUserSettingGroupBox.Name = "proxyUserSettingGroupBox";
            this.proxyUserSettingGroupBox.TabStop = false;
            // 
            // useProxyCredsCheckBox
            // 
            resources.ApplyResources(this.useProxyCredsCheckBox, "useProxyCredsCheckBox");
            this.useProxyCredsCheckBox.Name = "useProxyCredsCheckBox";
            this.useProxyCredsCheckBox.UseVisualStyleBackColor = true;
            this.useProxyCredsCheckBox.CheckedChanged += new System.EventHandler(this.useProxyCredsCheckBox_CheckedChanged);
            // 
            // useProxyCredsUserLabel
            // 
            resources.ApplyResources(this.useProxyCredsUserLabel, "useProxyCredsUserLabel");
            this.useProxyCredsUserLabel.Name = "useProxyCredsUserLabel";
            // 
            // useProxyCredsUserTextBox
            // 
            resources.ApplyResources(this.useProxyCredsUserTextBox, "useProxyCredsUserTextBox");
            this.useProxyCredsUserTextBox.Name = "useProxyCredsUserTextBox";
            this.useProxyCredsUserTextBox.UseSystemPasswordChar = true;
            // 
            // useProxyCredsPasswordLabel
            // 
            resources.ApplyResources(this.useProxyCredsPasswordLabel, "useProxyCredsPasswordLabel");
            this.useProxyCredsPasswordLabel.Name = "useProxyCredsPasswordLabel";
            // 
            // useProxyCredsPasswordTextBox
            // 
            resources.ApplyResources(this.useProxyCredsPasswordTextBox, "useProxyCredsPasswordTextBox");
            this.useProxyCredsPasswordTextBox.Name = "useProxyCredsPasswordTextBox";
            this.useProxyCredsPasswordTextBox.UseSystemPasswordChar = true;
            // 
            // proxyAddressSettingGroupBox
            // 
            resources.ApplyResources(this.proxyAddressSettingGroupBox, "proxyAddressSettingGroupBox");
            this.proxyAddressSettingGroupBox.Controls.Add(this.userDefinedProxyAddressTextBox);
            this.proxyAddressSettingGroupBox.Controls.Add(this.userDefinedProxyPortTextBox);
            this.proxyAddressSettingGroupBox.Controls.Add(this.userDefinedProxyPortLabel);
            this.proxyAddressSettingGroupBox.Controls.Add(this.userDefinedProxyAddressLabel);
            this.proxyAddressSettingGroupBox.Controls.Add(this.userDefinedProxySettingRadioButton);
            this.proxyAddressSettingGroupBox.Controls.Add(this.useDefaultProxySettingRadioButton);
            this.proxyAddressSettingGroupBox.Name = "proxyAddressSettingGroupBox";
            this.proxyAddressSettingGroupBox.TabStop = false;
            // 
            // userDefinedProxyAddressTextBox
            // 
            resources.ApplyResources(this.userDefinedProxyAddressTextBox, "userDefinedProxyAddressTextBox");
            this.userDefinedProxyAddressTextBox.Name = "userDefinedProxyAddressTextBox";
            // 
            // userDefinedProxyPortTextBox
            // 
            resources.ApplyResources(this.userDefinedProxyPortTextBox, "userDefinedProxyPortTextBox");
            this.userDefinedProxyPortTextBox.Name = "userDefinedProxyPortTextBox";
            // 
            // userDefinedProxyPortLabel
            // 
            resources.ApplyResources(this.userDefinedProxyPortLabel, "userDefinedProxyPortLabel");
            this.userDefinedProxyPortLabel.Name = "userDefinedProxyPortLabel";
            // 
            // userDefinedProxyAddressLabel
            // 
            resources.ApplyResources(this.userDefinedProxyAddressLabel, "userDefinedProxyAddressLabel");
            this.userDefinedProxyAddressLabel.Name = "userDefinedProxyAddressLabel";
            // 
            // userDefinedProxySettingRadioButton
            // 
            resources.ApplyResources(this.userDefinedProxySettingRadioButton, "userDefinedProxySettingRadioButton");
            this.userDefinedProxySettingRadioButton.Name = "userDefinedProxySettingRadioButton";
            this.userDefinedProxySettingRadioButton.TabStop = true;
            this.userDefinedProxySettingRadioButton.UseVisualStyleBackColor = true;
            this.userDefinedProxySettingRadioButton.CheckedChanged += new System.EventHandler(this.userDefinedProxySettingRadioButton_CheckedChanged);
            // 
            // useDefaultProxySettingRadioButton
            // 
            resources.ApplyResources(this.useDefaultProxySettingRadioButton, "useDefaultProxySettingRadioButton");
            this.useDefaultProxySettingRadioButton.Name = "useDefaultProxySettingRadioButton";
            this.useDefaultProxySettingRadioButton.TabStop = true;
            this.useDefaultProxySettingRadioButton.UseVisualStyleBackColor = true;
            // 
            // titleLabel
            // 
            resources.ApplyResources(this.titleLabel, "titleLabel");
            this.titleLabel.Name = "titleLabel";
            // 
            // applyButton
            // 
            resources.ApplyResources(this.applyButton, "applyButton");
            this.applyButton.Name = "applyButton";
            this.applyButton.UseVisualStyleBackColor = true;
            this.applyButton.Click += new System.EventHandler(this.applyButton_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.statusText });
            resources.ApplyResources(this.statusStrip1, "statusStrip1");
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.SizingGrip = false;
            // 
            // statusText
            // 
            this.statusText.Name = "statusText";
            resources.ApplyResources(this.statusText, "statusText");
            // 
            // errorProvider
            // 
            // Never blinks (BlinkStyle below); the rate is not 0 because Mono's ErrorProvider gives it to a timer,
            // which refuses 0.
            this.errorProvider.BlinkRate = 250;
            this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
            // 
            // PrivacyStatement
            // 
            resources.ApplyResources(this.PrivacyStatement, "PrivacyStatement");
            this.PrivacyStatement.Name = "PrivacyStatement";
            this.PrivacyStatement.TabStop = true;
            this.PrivacyStatement.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.PrivacyStatement_Clicked);
            // 
            // PersonalDataRightsNotice
            // 
            resources.ApplyResources(this.PersonalDataRightsNotice, "PersonalDataRightsNotice");
            this.PersonalDataRightsNotice.Name = "PersonalDataRightsNotice";
            this.PersonalDataRightsNotice.TabStop = true;
            this.PersonalDataRightsNotice.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.PersonalDataRightsNotice_Clicked);
            // 
            // CloudConnectorVersion
            // 
            resources.ApplyResources(this.CloudConnectorVersion, "CloudConnectorVersion");
            this.CloudConnectorVersion.Name = "CloudConnectorVersion";
            // 
            // troubleshootConnectorButton
            // 
            resources.ApplyResources(this.troubleshootConnectorButton, "troubleshootConnectorButton");
            this.troubleshootConnectorButton.Name = "troubleshootConnectorButton";
            this.troubleshootConnectorButton.UseVisualStyleBackColor = true;
            this.troubleshootConnectorButton.Click += new System.EventHandler(this.troubleshootConnectorButton_Click);
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.webProxyGroupBox);
            this.panel1.Controls.Add(this.titleLabel);
            this.panel1.Controls.Add(this.informationGroupBox);
            this.panel1.Controls.Add(this.applyButton);
            this.panel1.Controls.Add(this.statusStrip1);
            this.panel1.Controls.Add(this.PrivacyStatement);
            this.panel1.Controls.Add(this.PersonalDataRightsNotice);
            this.panel1.Controls.Add(this.CloudConnectorVersion);
            this.panel1.Controls.Add(this.troubleshootConnectorButton);
            this.panel1.Name = "panel1";
            // 
            // JetAdminCloudConnectorForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Name = "JetAdminCloudConnectorForm";
            this.informationGroupBox.ResumeLayout(false);
            this.informationGroupBox.PerformLayout();
            this.contactGroupBox.ResumeLayout(false);
            this.contactGroupBox.PerformLayout();
            this.webProxyGroupBox.ResumeLayout(false);
            this.proxyUserSettingGroupBox.ResumeLayout(false);
            this.proxyUserSettingGroupBox.PerformLayout();
            this.proxyAddressSettingGroupBox.ResumeLayout(false);
            this.proxyAddressSettingGroupBox.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)this.errorProvider).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
