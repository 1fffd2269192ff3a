/*
 * Edits the demo texts, display mode and text layer of a VFD customer display, kept on a
 * ConfigDisplay object. On load the form copies six text values from the config into three pairs
 * of text boxes and fills two combo boxes with enum values wrapped in EnumVal, so that each shows
 * its description. The show buttons send one pair to the display at once, the demo button runs a
 * demo with the selected layer and mode, and the set button stores all three pairs into display
 * layers 1 to 3. Each display action closes the serial port in a finally block and shows any
 * exception in an error box. Save copies the edits back to Config and closes the form, while Close
 * leaves Config as it was.
 */
using Galviren.Forms;
using Galviren.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Tools.ComponentModel.Design;

namespace Galviren.Classes.Device.Display
{
    #region VFD Demo editor
    /// <summary>
    /// VFD demo text form editor
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class UIVFDDemoEditor : GalvirenForm
    {
        public UIVFDDemoEditor(ConfigDisplay config)
        {
            InitializeComponent();
            pnlMainPanel.InitializeBorder(BackColor);
            // Config must be set before the form loads, because the load handler and the Display
            // getter both read it. The resource texts assigned below replace the designer texts,
            // which serve only as defaults.
            Config = config;
            label4.Text = Resources.Display_VFDDemoTextEditorTextDisplaySetup;
            label6.Text = Resources.Display_VFDDemoTextEditorTexts;
            label5.Text = Resources.Display_VFDDemoTextEditorDisplayType;
            lblState.Text = Resources.Display_VFDDemoTextEditorTextsSetup;
            btnShowDemo.Text = Resources.Display_VFDDemoTextEditorShowText;
            btnShowText3.Text = Resources.Display_VFDDemoTextEditorShowText;
            btnShowText2.Text = Resources.Display_VFDDemoTextEditorShowText;
            btnShowText1.Text = Resources.Display_VFDDemoTextEditorShowText;
            label3.Text = Resources.Display_VFDDemoTextEditorText3;
            label2.Text = Resources.Display_VFDDemoTextEditorText2;
            label1.Text = Resources.Display_VFDDemoTextEditorText1;
            btnSetText.Text = Resources.Display_VFDDemoTextEditorSentToDisplay;
            imageButton3.ButtonText = Resources.Display_VFDDemoTextEditorClose;
            imageButton3.ToolTip = Resources.Display_VFDDemoTextEditorCloseQuestion;
            lblConfigTitle.Text = Resources.Display_VFDDemoTextEditorTextsTitle;
            label11.Text = Resources.Display_VFDDemoTextEditorTitle;
            imageButton2.ToolTip = Resources.Display_VFDDemoTextEditorSaveButtonDesc;
            imageButton2.ButtonText = Resources.Display_VFDDemoTextEditorSaveButton;
            Text = Resources.Display_VFDDemoTextEditorTitle;
        }

        #region private variables
        private ConfigDisplay config;
        /// <summary>
        /// Created on first use by the Display getter and reused for every later action. Its serial
        /// port is closed after each action, but the object itself is kept.
        /// </summary>
        private Galviren.Classes.Device.Display.Display display;
        #endregion
        #region public properties

        /// <summary>
        /// Configuration
        /// </summary>
        public ConfigDisplay Config
        {
            get { return config; }
            set { config = value; }
        }
        /// <summary>
        /// Display
        /// </summary>
        public Galviren.Classes.Device.Display.Display Display
        {
            get
            {
                // Built from whatever Config holds on first access. A setter call can replace it,
                // and null makes the next read build a new one.
                if (display == null)
                    display = new Galviren.Classes.Device.Display.Display(Config);
                return display;
            }
            set { display = value; }
        }
        #endregion

        #region Form events

        /// <summary>
        /// VFD demo editor load
        /// </summary>
        private void ElfpPaymentsEditor_Load(object sender, EventArgs e)
        {
            txtText11.Text = Config.VFDDemoText11;
            txtText12.Text = Config.VFDDemoText12;
            txtText21.Text = Config.VFDDemoText21;
            txtText22.Text = Config.VFDDemoText22;
            txtText31.Text = Config.VFDDemoText31;
            txtText32.Text = Config.VFDDemoText32;
            // Lists every value of each enum in numeric order. The EnumVal wrapper lets the combo
            // box show a description while keeping the value to cast back.
            cboDisplayMode.Items.AddRange(Enum.GetValues(typeof(VFD650DisplayMode)).Cast<VFD650DisplayMode>().OrderBy(x => (int)x).Select(x => new EnumVal(x)).ToArray());
            cboTexts.Items.AddRange(Enum.GetValues(typeof(VFD650DisplayLayer)).Cast<VFD650DisplayLayer>().OrderBy(x => (int)x).Select(x => new EnumVal(x)).ToArray());
            // Selects the item whose value equals the stored setting. If no item matches, the
            // combo box is left with no selection.
            foreach (object item in cboDisplayMode.Items)
                if ((VFD650DisplayMode)((item as EnumVal).EnumItem) == Config.VFDDisplayMode)
                {
                    cboDisplayMode.SelectedItem = item;
                    break;
                }
            foreach (object item in cboTexts.Items)
                if ((VFD650DisplayLayer)((item as EnumVal).EnumItem) == Config.VFDDisplayLayer)
                {
                    cboTexts.SelectedItem = item;
                    break;
                }
            // Runs after the combo boxes are filled and selected.
            LoadIcon();
        }

        #endregion

        #region class helper take control for galviren display printer

        /// <summary>
        /// Pairs an enum value with display text. The combo boxes call ToString for each item's
        /// label, and the handlers read EnumItem and cast it back to the concrete enum.
        /// </summary>
        private class EnumVal
        {
            System.Enum enumItem;
            public EnumVal(System.Enum type)
            {
                EnumItem = type;
            }
            public System.Enum EnumItem
            {
                get { return enumItem; }
                set { enumItem = value; }
            }
            public override string ToString()
            {
                return EnumTypeConverter.GetDescription(EnumItem);
            }
        }

        #endregion

        #region events

        private void imageButton3_ButtonClick(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Show text on display
        /// </summary>
        private void ShowText(String line1, String line2)
        {
            try
            {
                Galviren.Classes.Device.Display.Display display = Display;
                try
                {
                    // The first line is padded to 20 characters, so the second always starts at
                    // position 21. For example, "Hello" gets 15 spaces and then line2. Text set in
                    // code is not limited by MaxLength, so a first line longer than 20 characters
                    // stays unchanged and shifts the second.
                    display.DisplayText(1, line1.PadRight(20, ' ') + line2);
                }
                finally
                {
                    // Runs whether or not the send succeeded, so the port is released between
                    // button presses.
                    if (display != null && display.SerialPort != null)
                        display.SerialPort.ClosePort(false);
                }
            }
            catch (Exception ex)
            {
                // Catches failures from creating the display as well as from sending. The form
                // stays open after the message.
                GlobalGalviren.GalvirenMsg.ShowErrorBox(this, ex.Message);
            }

        }


        private void imageButton2_ButtonClick(object sender, EventArgs e)
        {
            // Only the in-memory Config object is updated before the form closes.
            Config.VFDDemoText11 = txtText11.Text;
            Config.VFDDemoText12 = txtText12.Text;
            Config.VFDDemoText21 = txtText21.Text;
            Config.VFDDemoText22 = txtText22.Text;
            Config.VFDDemoText31 = txtText31.Text;
            Config.VFDDemoText32 = txtText32.Text;
            // Reads each enum back from the selected EnumVal. A selection exists when the load
            // handler found a match for the stored value.
            Config.VFDDisplayMode = (VFD650DisplayMode)((cboDisplayMode.SelectedItem as EnumVal).EnumItem);
            Config.VFDDisplayLayer = (VFD650DisplayLayer)((cboTexts.SelectedItem as EnumVal).EnumItem);
            Close();
        }

        /// <summary>
        /// Each show button sends its own pair of text boxes, for example pair 1 from txtText11 and
        /// txtText12, using the same layout as ShowText.
        /// </summary>
        private void btnShowText1_Click(object sender, EventArgs e)
        {
            ShowText(txtText11.Text, txtText12.Text);
        }

        private void btnShowText2_Click(object sender, EventArgs e)
        {
            ShowText(txtText21.Text, txtText22.Text);
        }

        private void btnShowText3_Click(object sender, EventArgs e)
        {
            ShowText(txtText31.Text, txtText32.Text);
        }

        private void btnShowDemo_Click(object sender, EventArgs e)
        {
            try
            {
                Galviren.Classes.Device.Display.Display display = Display;
                try
                {
                    // Uses the current combo box selections rather than the saved Config values,
                    // so changes can be tried before saving.
                    display.LowVFDRunDemo((VFD650DisplayLayer)((cboTexts.SelectedItem as EnumVal).EnumItem), (VFD650DisplayMode)((cboDisplayMode.SelectedItem as EnumVal).EnumItem));
                }
                finally
                {
                    if (display != null && display.SerialPort != null)
                        display.SerialPort.ClosePort(false);
                }
            }
            catch (Exception ex)
            {

                GlobalGalviren.GalvirenMsg.ShowErrorBox(this, ex.Message);
            }
        }

        private void btnSetText_Click(object sender, EventArgs e)
        {
            try
            {
                Galviren.Classes.Device.Display.Display display = Display;
                try
                {
                    // Each pair is shown first and then saved into its layer, so every save call
                    // must follow its own display call. If a step throws, the layers already
                    // written stay written and no info box appears.
                    display.LowVFDDisplayText(1, txtText11.Text.PadRight(20, ' ') + txtText12.Text);
                    display.LowVFDSaveDisplay(VFD650Layer.Layer1);
                    display.LowVFDDisplayText(1, txtText21.Text.PadRight(20, ' ') + txtText22.Text);
                    display.LowVFDSaveDisplay(VFD650Layer.Layer2);
                    display.LowVFDDisplayText(1, txtText31.Text.PadRight(20, ' ') + txtText32.Text);
                    display.LowVFDSaveDisplay(VFD650Layer.Layer3);
                    // Reached only after all three layers were written.
                    GlobalGalviren.GalvirenMsg.ShowInfoBox(Resources.Display_VFDDemoTextEditorTextsSaved);
                }
                finally
                {
                    if (display != null && display.SerialPort != null)
                        display.SerialPort.ClosePort(false);
                }
            }
            catch (Exception ex)
            {

                GlobalGalviren.GalvirenMsg.ShowErrorBox(this, ex.Message);
            }
        }

        #endregion

        #region Designer
        /// <summary>
        /// Holds designer components and is released in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private GalvirenBorderPanel pnlMainPanel;
        private ImageButton imageButton3;
        private System.Windows.Forms.Label lblConfigTitle;
        private System.Windows.Forms.Label label11;
        public System.Windows.Forms.Label lblState;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.Button btnSetText;
        public System.Windows.Forms.Label label4;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ComboBox cboDisplayMode;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ComboBox cboTexts;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button btnShowDemo;
        private System.Windows.Forms.Button btnShowText3;
        private System.Windows.Forms.Button btnShowText2;
        private System.Windows.Forms.Button btnShowText1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtText32;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtText22;
        private System.Windows.Forms.TextBox txtText31;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtText21;
        private System.Windows.Forms.TextBox txtText12;
        private System.Windows.Forms.TextBox txtText11;
        private ImageButton imageButton2;


        /// <summary>
        /// Uvolnenie prostriedkov.
        /// </summary>
        /// <param name="disposing">hodnota true, ak sa majú spravované prostriedky odstrániť; inak, to je hodnota false.</param>
        protected override void Dispose(bool disposing)
        {
            // Managed components are released only when disposing is true. The base call always
            // runs.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Kód vygenerovaný pomocou Návrhára formulárov systému Windows

        /// <summary>
        /// Inicializácia ovládacích prvkov formulára.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlMainPanel = new Galviren.Classes.GalvirenBorderPanel();
            this.label4 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cboDisplayMode = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.cboTexts = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.btnShowDemo = new System.Windows.Forms.Button();
            this.lblState = new System.Windows.Forms.Label();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.btnShowText3 = new System.Windows.Forms.Button();
            this.btnShowText2 = new System.Windows.Forms.Button();
            this.btnShowText1 = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.txtText32 = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtText22 = new System.Windows.Forms.TextBox();
            this.txtText31 = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txtText21 = new System.Windows.Forms.TextBox();
            this.txtText12 = new System.Windows.Forms.TextBox();
            this.txtText11 = new System.Windows.Forms.TextBox();
            this.btnSetText = new System.Windows.Forms.Button();
            this.imageButton3 = new Galviren.Forms.ImageButton();
            this.lblConfigTitle = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.imageButton2 = new Galviren.Forms.ImageButton();
            this.pnlMainPanel.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMainPanel
            // 
            this.pnlMainPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlMainPanel.BackColor = System.Drawing.Color.White;
            this.pnlMainPanel.Controls.Add(this.label4);
            this.pnlMainPanel.Controls.Add(this.groupBox1);
            this.pnlMainPanel.Controls.Add(this.lblState);
            this.pnlMainPanel.Controls.Add(this.groupBox4);
            this.pnlMainPanel.Location = new System.Drawing.Point(12, 68);
            this.pnlMainPanel.Name = "pnlMainPanel";
            this.pnlMainPanel.Size = new System.Drawing.Size(418, 392);
            this.pnlMainPanel.TabIndex = 0;
            // 
            // label4
            // 
            this.label4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label4.AutoSize = true;
            this.label4.BackColor = System.Drawing.Color.Transparent;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.12727F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label4.ForeColor = System.Drawing.Color.Green;
            this.label4.Location = new System.Drawing.Point(45, 258);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(228, 20);
            this.label4.TabIndex = 3;
            this.label4.Text = "Nastavenie zobrazenia textov";
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.cboDisplayMode);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.cboTexts);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.btnShowDemo);
            this.groupBox1.Location = new System.Drawing.Point(31, 261);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(376, 98);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            // 
            // cboDisplayMode
            // 
            this.cboDisplayMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboDisplayMode.FormattingEnabled = true;
            this.cboDisplayMode.Location = new System.Drawing.Point(86, 23);
            this.cboDisplayMode.Name = "cboDisplayMode";
            this.cboDisplayMode.Size = new System.Drawing.Size(197, 21);
            this.cboDisplayMode.TabIndex = 1;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(15, 53);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(38, 15);
            this.label6.TabIndex = 2;
            this.label6.Text = "Texty:";
            // 
            // cboTexts
            // 
            this.cboTexts.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboTexts.FormattingEnabled = true;
            this.cboTexts.Location = new System.Drawing.Point(86, 50);
            this.cboTexts.Name = "cboTexts";
            this.cboTexts.Size = new System.Drawing.Size(197, 21);
            this.cboTexts.TabIndex = 3;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(15, 26);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(72, 15);
            this.label5.TabIndex = 0;
            this.label5.Text = "Zobrazenie:";
            // 
            // btnShowDemo
            // 
            this.btnShowDemo.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnShowDemo.FlatAppearance.BorderSize = 0;
            this.btnShowDemo.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnShowDemo.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.854546F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.btnShowDemo.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnShowDemo.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnShowDemo.Location = new System.Drawing.Point(299, 21);
            this.btnShowDemo.Name = "btnShowDemo";
            this.btnShowDemo.Size = new System.Drawing.Size(61, 23);
            this.btnShowDemo.TabIndex = 4;
            this.btnShowDemo.Text = "Zobraz";
            this.btnShowDemo.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnShowDemo.UseVisualStyleBackColor = false;
            this.btnShowDemo.Click += new System.EventHandler(this.btnShowDemo_Click);
            // 
            // lblState
            // 
            this.lblState.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblState.AutoSize = true;
            this.lblState.BackColor = System.Drawing.Color.Transparent;
            this.lblState.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.12727F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lblState.ForeColor = System.Drawing.Color.Green;
            this.lblState.Location = new System.Drawing.Point(45, 18);
            this.lblState.Name = "lblState";
            this.lblState.Size = new System.Drawing.Size(141, 20);
            this.lblState.TabIndex = 1;
            this.lblState.Text = "Nastavenie textov";
            // 
            // groupBox4
            // 
            this.groupBox4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox4.Controls.Add(this.btnShowText3);
            this.groupBox4.Controls.Add(this.btnShowText2);
            this.groupBox4.Controls.Add(this.btnShowText1);
            this.groupBox4.Controls.Add(this.label3);
            this.groupBox4.Controls.Add(this.txtText32);
            this.groupBox4.Controls.Add(this.label2);
            this.groupBox4.Controls.Add(this.txtText22);
            this.groupBox4.Controls.Add(this.txtText31);
            this.groupBox4.Controls.Add(this.label1);
            this.groupBox4.Controls.Add(this.txtText21);
            this.groupBox4.Controls.Add(this.txtText12);
            this.groupBox4.Controls.Add(this.txtText11);
            this.groupBox4.Controls.Add(this.btnSetText);
            this.groupBox4.Location = new System.Drawing.Point(31, 21);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(376, 234);
            this.groupBox4.TabIndex = 0;
            this.groupBox4.TabStop = false;
            // 
            // btnShowText3
            // 
            this.btnShowText3.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnShowText3.FlatAppearance.BorderSize = 0;
            this.btnShowText3.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnShowText3.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.854546F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.btnShowText3.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnShowText3.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnShowText3.Location = new System.Drawing.Point(299, 139);
            this.btnShowText3.Name = "btnShowText3";
            this.btnShowText3.Size = new System.Drawing.Size(61, 23);
            this.btnShowText3.TabIndex = 11;
            this.btnShowText3.Text = "Zobraz";
            this.btnShowText3.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnShowText3.UseVisualStyleBackColor = false;
            this.btnShowText3.Click += new System.EventHandler(this.btnShowText3_Click);
            // 
            // btnShowText2
            // 
            this.btnShowText2.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnShowText2.FlatAppearance.BorderSize = 0;
            this.btnShowText2.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnShowText2.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.854546F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.btnShowText2.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnShowText2.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnShowText2.Location = new System.Drawing.Point(299, 83);
            this.btnShowText2.Name = "btnShowText2";
            this.btnShowText2.Size = new System.Drawing.Size(61, 23);
            this.btnShowText2.TabIndex = 7;
            this.btnShowText2.Text = "Zobraz";
            this.btnShowText2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnShowText2.UseVisualStyleBackColor = false;
            this.btnShowText2.Click += new System.EventHandler(this.btnShowText2_Click);
            // 
            // btnShowText1
            // 
            this.btnShowText1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnShowText1.FlatAppearance.BorderSize = 0;
            this.btnShowText1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnShowText1.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.854546F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.btnShowText1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnShowText1.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnShowText1.Location = new System.Drawing.Point(299, 27);
            this.btnShowText1.Name = "btnShowText1";
            this.btnShowText1.Size = new System.Drawing.Size(61, 23);
            this.btnShowText1.TabIndex = 3;
            this.btnShowText1.Text = "Zobraz";
            this.btnShowText1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnShowText1.UseVisualStyleBackColor = false;
            this.btnShowText1.Click += new System.EventHandler(this.btnShowText1_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(15, 144);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(43, 15);
            this.label3.TabIndex = 8;
            this.label3.Text = "Text 3:";
            // 
            // txtText32
            // 
            this.txtText32.Font = new System.Drawing.Font("Courier New", 8.830189F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.txtText32.Location = new System.Drawing.Point(64, 168);
            this.txtText32.MaxLength = 20;
            this.txtText32.Name = "txtText32";
            this.txtText32.Size = new System.Drawing.Size(219, 22);
            this.txtText32.TabIndex = 10;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(15, 88);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(43, 15);
            this.label2.TabIndex = 4;
            this.label2.Text = "Text 2:";
            // 
            // txtText22
            // 
            this.txtText22.Font = new System.Drawing.Font("Courier New", 8.830189F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.txtText22.Location = new System.Drawing.Point(64, 112);
            this.txtText22.MaxLength = 20;
            this.txtText22.Name = "txtText22";
            this.txtText22.Size = new System.Drawing.Size(219, 22);
            this.txtText22.TabIndex = 6;
            // 
            // txtText31
            // 
            this.txtText31.Font = new System.Drawing.Font("Courier New", 8.830189F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.txtText31.Location = new System.Drawing.Point(64, 140);
            this.txtText31.MaxLength = 20;
            this.txtText31.Name = "txtText31";
            this.txtText31.Size = new System.Drawing.Size(219, 22);
            this.txtText31.TabIndex = 9;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 32);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(43, 15);
            this.label1.TabIndex = 0;
            this.label1.Text = "Text 1:";
            // 
            // txtText21
            // 
            this.txtText21.Font = new System.Drawing.Font("Courier New", 8.830189F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.txtText21.Location = new System.Drawing.Point(64, 84);
            this.txtText21.MaxLength = 20;
            this.txtText21.Name = "txtText21";
            this.txtText21.Size = new System.Drawing.Size(219, 22);
            this.txtText21.TabIndex = 5;
            // 
            // txtText12
            // 
            this.txtText12.Font = new System.Drawing.Font("Courier New", 8.830189F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.txtText12.Location = new System.Drawing.Point(64, 56);
            this.txtText12.MaxLength = 20;
            this.txtText12.Name = "txtText12";
            this.txtText12.Size = new System.Drawing.Size(219, 22);
            this.txtText12.TabIndex = 2;
            // 
            // txtText11
            // 
            this.txtText11.Font = new System.Drawing.Font("Courier New", 8.830189F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.txtText11.Location = new System.Drawing.Point(64, 28);
            this.txtText11.MaxLength = 20;
            this.txtText11.Name = "txtText11";
            this.txtText11.Size = new System.Drawing.Size(219, 22);
            this.txtText11.TabIndex = 1;
            // 
            // btnSetText
            // 
            this.btnSetText.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnSetText.FlatAppearance.BorderSize = 0;
            this.btnSetText.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnSetText.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.854546F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.btnSetText.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnSetText.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnSetText.Location = new System.Drawing.Point(238, 196);
            this.btnSetText.Name = "btnSetText";
            this.btnSetText.Size = new System.Drawing.Size(122, 23);
            this.btnSetText.TabIndex = 12;
            this.btnSetText.Text = "Nastav na displej";
            this.btnSetText.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnSetText.UseVisualStyleBackColor = false;
            this.btnSetText.Click += new System.EventHandler(this.btnSetText_Click);
            // 
            // imageButton3
            // 
            this.imageButton3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(81)))), ((int)(((byte)(145)))), ((int)(((byte)(207)))));
            this.imageButton3.ButtonDisableImage = null;
            this.imageButton3.ButtonImage = global::Galviren.Properties.Resources.quit_32x32;
            this.imageButton3.ButtonText = "Zatvoriť";
            this.imageButton3.Location = new System.Drawing.Point(103, 12);
            this.imageButton3.Name = "imageButton3";
            this.imageButton3.Size = new System.Drawing.Size(103, 36);
            this.imageButton3.TabIndex = 4;
            this.imageButton3.ToolTip = "Zatvoriť formulár bez uloženia nastavenia";
            this.imageButton3.ButtonClick += new System.EventHandler(this.imageButton3_ButtonClick);
            // 
            // lblConfigTitle
            // 
            this.lblConfigTitle.AutoSize = true;
            this.lblConfigTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.854546F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lblConfigTitle.ForeColor = System.Drawing.Color.White;
            this.lblConfigTitle.Location = new System.Drawing.Point(13, 50);
            this.lblConfigTitle.Name = "lblConfigTitle";
            this.lblConfigTitle.Size = new System.Drawing.Size(63, 15);
            this.lblConfigTitle.TabIndex = 1;
            this.lblConfigTitle.Text = "Demo text";
            // 
            // label11
            // 
            this.label11.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label11.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(81)))), ((int)(((byte)(145)))), ((int)(((byte)(207)))));
            this.label11.Font = new System.Drawing.Font("Verdana", 9.818182F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label11.ForeColor = System.Drawing.Color.White;
            this.label11.Location = new System.Drawing.Point(221, 16);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(204, 33);
            this.label11.TabIndex = 2;
            this.label11.Text = "Nastavenie demo textu";
            this.label11.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // imageButton2
            // 
            this.imageButton2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(81)))), ((int)(((byte)(145)))), ((int)(((byte)(207)))));
            this.imageButton2.ButtonDisableImage = null;
            this.imageButton2.ButtonImage = global::Galviren.Properties.Resources.save_32x32;
            this.imageButton2.ButtonText = "Uložiť";
            this.imageButton2.Location = new System.Drawing.Point(10, 12);
            this.imageButton2.Name = "imageButton2";
            this.imageButton2.Size = new System.Drawing.Size(86, 36);
            this.imageButton2.TabIndex = 3;
            this.imageButton2.ToolTip = "Uložiť nastavenia a zatvoriť formulár";
            this.imageButton2.ButtonClick += new System.EventHandler(this.imageButton2_ButtonClick);
            // 
            // UIVFDDemoEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(81)))), ((int)(((byte)(145)))), ((int)(((byte)(207)))));
            this.ClientSize = new System.Drawing.Size(436, 483);
            this.Controls.Add(this.imageButton2);
            this.Controls.Add(this.lblConfigTitle);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.pnlMainPanel);
            this.Controls.Add(this.imageButton3);
            this.Name = "UIVFDDemoEditor";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Nastavenie demo textu";
            this.Load += new System.EventHandler(this.ElfpPaymentsEditor_Load);
            this.pnlMainPanel.ResumeLayout(false);
            this.pnlMainPanel.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }


        #endregion

        #endregion
    }

    #endregion
}
