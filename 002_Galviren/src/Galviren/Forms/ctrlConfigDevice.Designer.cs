namespace Galviren.Forms
{
    partial class ctrlConfigDevice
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pnlDeviceConfig = new System.Windows.Forms.Panel();
            this.uiPayTermEcrConfig2 = new Galviren.Classes.Device.PayTermEcr.UIPayTermEcrConfig();
            this.uiPayTermEcrConfig1 = new Galviren.Classes.Device.PayTermEcr.UIPayTermEcrConfig();
            this.uiFiskalPROConfig1 = new Galviren.Classes.Device.FiskalPRO.UIFiskalPROConfig();
            this.uiEETOnlineConfig = new Galviren.Classes.Device.EET.UIEETOnlineConfig();
            this.uiPegasFM06Config1 = new Galviren.Classes.Device.Pegas.UIPegasFM06Config();
            this.uiDisplayConfig1 = new Galviren.Classes.Device.Display.UIDisplayConfig();
            this.uiCashPrinterConfig1 = new Galviren.Classes.Device.CashPrinter.UICashPrinterConfig();
            this.uiTelbetecFPConfig1 = new Galviren.Classes.Device.Elfp.UITelbetecFPConfig();
            this.uiPOSClientConfig1 = new Galviren.Classes.Device.ServerService.UIPOSClientConfig();
            this.uiTelbetecRegConfig1 = new TorneLio.UITelbetecRegConfig();
            this.uiTelralixFMConfig1 = new FM3000Driver.UITelralixFMConfig();
            this.label2 = new System.Windows.Forms.Label();
            this.cboDeviceType = new System.Windows.Forms.ComboBox();
            this.chkActive = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtCode = new System.Windows.Forms.TextBox();
            this.tt = new System.Windows.Forms.ToolTip(this.components);
            this.uiFiskalPROConfig2 = new Galviren.Classes.Device.FiskalPRO.UIFiskalPROConfig();
            this.pnlDeviceConfig.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlDeviceConfig
            // 
            this.pnlDeviceConfig.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlDeviceConfig.Controls.Add(this.uiFiskalPROConfig2);
            this.pnlDeviceConfig.Controls.Add(this.uiFiskalPROConfig1);
            this.pnlDeviceConfig.Controls.Add(this.uiEETOnlineConfig);
            this.pnlDeviceConfig.Controls.Add(this.uiPegasFM06Config1);
            this.pnlDeviceConfig.Controls.Add(this.uiDisplayConfig1);
            this.pnlDeviceConfig.Controls.Add(this.uiCashPrinterConfig1);
            this.pnlDeviceConfig.Controls.Add(this.uiTelbetecFPConfig1);
            this.pnlDeviceConfig.Controls.Add(this.uiPOSClientConfig1);
            this.pnlDeviceConfig.Controls.Add(this.uiTelbetecRegConfig1);
            this.pnlDeviceConfig.Controls.Add(this.uiTelralixFMConfig1);
            this.pnlDeviceConfig.Controls.Add(this.uiPayTermEcrConfig2);
            this.pnlDeviceConfig.Controls.Add(this.uiPayTermEcrConfig1);
            this.pnlDeviceConfig.Location = new System.Drawing.Point(0, 30);
            this.pnlDeviceConfig.Name = "pnlDeviceConfig";
            this.pnlDeviceConfig.Padding = new System.Windows.Forms.Padding(2, 0, 0, 0);
            this.pnlDeviceConfig.Size = new System.Drawing.Size(566, 459);
            this.pnlDeviceConfig.TabIndex = 3;
            // 
            // uiPayTermEcrConfig2
            // 
            this.uiPayTermEcrConfig2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uiPayTermEcrConfig2.Location = new System.Drawing.Point(2, 0);
            this.uiPayTermEcrConfig2.Margin = new System.Windows.Forms.Padding(4);
            this.uiPayTermEcrConfig2.Name = "uiPayTermEcrConfig2";
            this.uiPayTermEcrConfig2.Size = new System.Drawing.Size(564, 459);
            this.uiPayTermEcrConfig2.TabIndex = 10;
            // 
            // uiPayTermEcrConfig1
            // 
            this.uiPayTermEcrConfig1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uiPayTermEcrConfig1.Location = new System.Drawing.Point(2, 0);
            this.uiPayTermEcrConfig1.Margin = new System.Windows.Forms.Padding(4);
            this.uiPayTermEcrConfig1.Name = "uiPayTermEcrConfig1";
            this.uiPayTermEcrConfig1.Size = new System.Drawing.Size(564, 459);
            this.uiPayTermEcrConfig1.TabIndex = 9;
            // 
            // uiFiskalPROConfig1
            // 
            this.uiFiskalPROConfig1.BackColor = System.Drawing.Color.White;
            this.uiFiskalPROConfig1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uiFiskalPROConfig1.Location = new System.Drawing.Point(2, 0);
            this.uiFiskalPROConfig1.Margin = new System.Windows.Forms.Padding(4);
            this.uiFiskalPROConfig1.Name = "uiFiskalPROConfig1";
            this.uiFiskalPROConfig1.Size = new System.Drawing.Size(564, 459);
            this.uiFiskalPROConfig1.TabIndex = 7;
            this.uiFiskalPROConfig1.Visible = false;
            // 
            // uiEETOnlineConfig
            // 
            this.uiEETOnlineConfig.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uiEETOnlineConfig.Location = new System.Drawing.Point(2, 0);
            this.uiEETOnlineConfig.Margin = new System.Windows.Forms.Padding(4);
            this.uiEETOnlineConfig.Name = "uiEETOnlineConfig";
            this.uiEETOnlineConfig.Size = new System.Drawing.Size(564, 459);
            this.uiEETOnlineConfig.TabIndex = 8;
            this.uiEETOnlineConfig.Visible = false;
            // 
            // uiPegasFM06Config1
            // 
            this.uiPegasFM06Config1.BackColor = System.Drawing.Color.White;
            this.uiPegasFM06Config1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uiPegasFM06Config1.Location = new System.Drawing.Point(2, 0);
            this.uiPegasFM06Config1.Margin = new System.Windows.Forms.Padding(4);
            this.uiPegasFM06Config1.Name = "uiPegasFM06Config1";
            this.uiPegasFM06Config1.Size = new System.Drawing.Size(564, 459);
            this.uiPegasFM06Config1.TabIndex = 7;
            this.uiPegasFM06Config1.Visible = false;
            // 
            // uiDisplayConfig1
            // 
            this.uiDisplayConfig1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uiDisplayConfig1.Location = new System.Drawing.Point(2, 0);
            this.uiDisplayConfig1.Margin = new System.Windows.Forms.Padding(4);
            this.uiDisplayConfig1.Name = "uiDisplayConfig1";
            this.uiDisplayConfig1.Size = new System.Drawing.Size(564, 459);
            this.uiDisplayConfig1.TabIndex = 6;
            // 
            // uiCashPrinterConfig1
            // 
            this.uiCashPrinterConfig1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uiCashPrinterConfig1.Location = new System.Drawing.Point(2, 0);
            this.uiCashPrinterConfig1.Margin = new System.Windows.Forms.Padding(4);
            this.uiCashPrinterConfig1.Name = "uiCashPrinterConfig1";
            this.uiCashPrinterConfig1.Size = new System.Drawing.Size(564, 459);
            this.uiCashPrinterConfig1.TabIndex = 5;
            this.uiCashPrinterConfig1.Visible = false;
            // 
            // uiTelbetecFPConfig1
            // 
            this.uiTelbetecFPConfig1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uiTelbetecFPConfig1.Location = new System.Drawing.Point(2, 0);
            this.uiTelbetecFPConfig1.Margin = new System.Windows.Forms.Padding(4);
            this.uiTelbetecFPConfig1.Name = "uiTelbetecFPConfig1";
            this.uiTelbetecFPConfig1.Size = new System.Drawing.Size(564, 459);
            this.uiTelbetecFPConfig1.TabIndex = 3;
            this.uiTelbetecFPConfig1.Visible = false;
            // 
            // uiPOSClientConfig1
            // 
            this.uiPOSClientConfig1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uiPOSClientConfig1.Location = new System.Drawing.Point(2, 0);
            this.uiPOSClientConfig1.Margin = new System.Windows.Forms.Padding(4);
            this.uiPOSClientConfig1.Name = "uiPOSClientConfig1";
            this.uiPOSClientConfig1.Size = new System.Drawing.Size(564, 459);
            this.uiPOSClientConfig1.TabIndex = 4;
            this.uiPOSClientConfig1.Visible = false;
            // 
            // uiTelbetecRegConfig1
            // 
            this.uiTelbetecRegConfig1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uiTelbetecRegConfig1.Location = new System.Drawing.Point(2, 0);
            this.uiTelbetecRegConfig1.Name = "uiTelbetecRegConfig1";
            this.uiTelbetecRegConfig1.Size = new System.Drawing.Size(564, 459);
            this.uiTelbetecRegConfig1.TabIndex = 1;
            this.uiTelbetecRegConfig1.Visible = false;
            // 
            // uiTelralixFMConfig1
            // 
            this.uiTelralixFMConfig1.BackColor = System.Drawing.Color.White;
            this.uiTelralixFMConfig1.Config = null;
            this.uiTelralixFMConfig1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uiTelralixFMConfig1.Handshaking = ((byte)(0));
            this.uiTelralixFMConfig1.Location = new System.Drawing.Point(2, 0);
            this.uiTelralixFMConfig1.Margin = new System.Windows.Forms.Padding(4);
            this.uiTelralixFMConfig1.Name = "uiTelralixFMConfig1";
            this.uiTelralixFMConfig1.PrintMode = ((byte)(0));
            this.uiTelralixFMConfig1.Size = new System.Drawing.Size(564, 459);
            this.uiTelralixFMConfig1.TabIndex = 2;
            this.uiTelralixFMConfig1.Visible = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label2.Location = new System.Drawing.Point(64, 8);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(28, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Typ:";
            // 
            // cboDeviceType
            // 
            this.cboDeviceType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cboDeviceType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboDeviceType.FormattingEnabled = true;
            this.cboDeviceType.Location = new System.Drawing.Point(99, 5);
            this.cboDeviceType.Name = "cboDeviceType";
            this.cboDeviceType.Size = new System.Drawing.Size(171, 21);
            this.cboDeviceType.TabIndex = 4;
            this.cboDeviceType.SelectedIndexChanged += new System.EventHandler(this.cboDeviceType_SelectedIndexChanged);
            // 
            // chkActive
            // 
            this.chkActive.AutoSize = true;
            this.chkActive.Location = new System.Drawing.Point(3, 7);
            this.chkActive.Name = "chkActive";
            this.chkActive.Size = new System.Drawing.Size(64, 17);
            this.chkActive.TabIndex = 7;
            this.chkActive.Text = "Aktívne";
            this.chkActive.UseVisualStyleBackColor = true;
            this.chkActive.CheckedChanged += new System.EventHandler(this.chkActive_CheckedChanged);
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label3.AutoSize = true;
            this.label3.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label3.Location = new System.Drawing.Point(276, 8);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(119, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "Názov (kód) zariadenia:";
            // 
            // txtCode
            // 
            this.txtCode.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.txtCode.Location = new System.Drawing.Point(418, 6);
            this.txtCode.Name = "txtCode";
            this.txtCode.Size = new System.Drawing.Size(145, 20);
            this.txtCode.TabIndex = 8;
            this.txtCode.TextChanged += new System.EventHandler(this.txtCode_TextChanged);
            // 
            // tt
            // 
            this.tt.AutoPopDelay = 15000;
            this.tt.InitialDelay = 500;
            this.tt.ReshowDelay = 100;
            // 
            // uiFiskalPROConfig2
            // 
            this.uiFiskalPROConfig2.BackColor = System.Drawing.Color.White;
            this.uiFiskalPROConfig2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uiFiskalPROConfig2.Location = new System.Drawing.Point(2, 0);
            this.uiFiskalPROConfig2.Margin = new System.Windows.Forms.Padding(4);
            this.uiFiskalPROConfig2.Name = "uiFiskalPROConfig2";
            this.uiFiskalPROConfig2.Size = new System.Drawing.Size(564, 459);
            this.uiFiskalPROConfig2.TabIndex = 11;
            this.uiFiskalPROConfig2.Visible = false;
            // 
            // ctrlConfigDevice
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.txtCode);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cboDeviceType);
            this.Controls.Add(this.pnlDeviceConfig);
            this.Controls.Add(this.chkActive);
            this.Name = "ctrlConfigDevice";
            this.Size = new System.Drawing.Size(566, 489);
            this.Load += new System.EventHandler(this.ConfigDevice_Load);
            this.pnlDeviceConfig.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        private System.Windows.Forms.Panel pnlDeviceConfig;
        private FM3000Driver.UITelralixFMConfig uiTelralixFMConfig1;
        private Galviren.Classes.Device.Elfp.UITelbetecFPConfig uiTelbetecFPConfig1;
        private Galviren.Classes.Device.ServerService.UIPOSClientConfig uiPOSClientConfig1;
        private TorneLio.UITelbetecRegConfig uiTelbetecRegConfig1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cboDeviceType;
        private System.Windows.Forms.CheckBox chkActive;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtCode;
        private System.Windows.Forms.ToolTip tt;
        private Galviren.Classes.Device.CashPrinter.UICashPrinterConfig uiCashPrinterConfig1;
        private Galviren.Classes.Device.Display.UIDisplayConfig uiDisplayConfig1;
        private Galviren.Classes.Device.Pegas.UIPegasFM06Config uiPegasFM06Config1;
        private Galviren.Classes.Device.EET.UIEETOnlineConfig uiEETOnlineConfig;
        private Galviren.Classes.Device.FiskalPRO.UIFiskalPROConfig uiFiskalPROConfig1;
        private Galviren.Classes.Device.PayTermEcr.UIPayTermEcrConfig uiPayTermEcrConfig1;
        private Galviren.Classes.Device.PayTermEcr.UIPayTermEcrConfig uiPayTermEcrConfig2;
        private Galviren.Classes.Device.FiskalPRO.UIFiskalPROConfig uiFiskalPROConfig2;
        #endregion
    }
}
