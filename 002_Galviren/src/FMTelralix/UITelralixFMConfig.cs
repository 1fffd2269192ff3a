/*
 * A settings page that shows a ConfigFMTelralix in a categorized property grid and lets the user
 * test communication with the device. LoadPage must run first: it substitutes a new configuration
 * for null, matches the grid's background to the parent's, registers an expandable-properties type
 * description provider for the configuration's type and makes the object the grid's selection. The
 * grid edits that object in place, so Config, Handshaking, PrintMode and SavePage all read or
 * write the grid's selected object, and the test button builds a communication object from it.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using FMTelralix;
using Galviren.Classes;
using Tools.ComponentModel.Design;

namespace FM3000Driver
{
    /// <summary>
    /// Stránka nastavení fiškálneho modulu Telralix FT4000.
    /// </summary>
    [ComVisible(false)]
    public class UITelralixFMConfig : UserControl
    {
        private ToolTip tt;
        private Button btnTest;
        private Tools.Windows.Forms.PropertyGrid prgProperties;
        private IContainer components;

        public UITelralixFMConfig()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            // The container owns the tooltip created in InitializeComponent, so disposing it
            // releases the tooltip together with this control.
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tt = new System.Windows.Forms.ToolTip(this.components);
            this.btnTest = new System.Windows.Forms.Button();
            this.prgProperties = new Tools.Windows.Forms.PropertyGrid();
            this.SuspendLayout();
            // 
            // btnTest
            // 
            this.btnTest.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnTest.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnTest.Location = new System.Drawing.Point(3, 410);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new System.Drawing.Size(75, 23);
            this.btnTest.TabIndex = 1;
            this.btnTest.Text = "Test kom.";
            this.tt.SetToolTip(this.btnTest, "Test komunikácie so zariadením");
            this.btnTest.UseVisualStyleBackColor = true;
            this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
            // 
            // prgProperties
            // 
            this.prgProperties.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.prgProperties.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.prgProperties.Location = new System.Drawing.Point(1, 0);
            this.prgProperties.Name = "prgProperties";
            this.prgProperties.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            this.prgProperties.Size = new System.Drawing.Size(493, 404);
            this.prgProperties.TabIndex = 0;
            // 
            // UITelralixFMConfig
            // 
            this.Controls.Add(this.btnTest);
            this.Controls.Add(this.prgProperties);
            this.Name = "UITelralixFMConfig";
            this.Size = new System.Drawing.Size(497, 436);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Konfigurácia zobrazená v stránke.
        /// </summary>
        public ConfigFMTelralix Config
        {
            // Null when nothing is selected or the selection is not a ConfigFMTelralix;
            // Handshaking and PrintMode then read 0 and ignore writes.
            get { return this.prgProperties.SelectedObject as ConfigFMTelralix; }
            set { this.prgProperties.SelectedObject = value; }
        }

        /// <summary>
        /// Handshaking portu zobrazenej konfigurácie (bez konfigurácie 0).
        /// </summary>
        public byte Handshaking
        {
            get { return Config == null ? (byte)0 : (byte)Config.Handshaking; }
            set
            {
                if (Config != null)
                    Config.Handshaking = value;
            }
        }

        /// <summary>
        /// Režim tlače zobrazenej konfigurácie (bez konfigurácie 0).
        /// </summary>
        public byte PrintMode
        {
            get { return Config == null ? (byte)0 : (byte)Config.PrintMode; }
            set
            {
                // A C# enum cast does not check its value, so a byte with no matching PrintMode
                // member is stored as it is.
                if (Config != null)
                    Config.PrintMode = (Galviren.Classes.PrintMode)value;
            }
        }

        public void LoadPage(ConfigFMTelralix config)
        {
            if (config == null)
                config = new ConfigFMTelralix();

            // Without a parent the grid keeps its own background colour.
            if (this.Parent != null)
                this.prgProperties.BackColor = this.Parent.BackColor;

            // Nested settings (PrinterConfig) are expandable in the grid.
            TypeDescriptor.AddProvider(new ExpandablePropertiesTypeDescriptionProvider(config.GetType()), config.GetType());
            // The provider is registered before the object is selected, so the grid already sees
            // it when it builds the rows for the new selection.
            this.Config = config;
        }

        /// <summary>
        /// Edits are made in place, so this returns the object given to LoadPage (or the one created there).
        /// </summary>
        public ConfigFMTelralix SavePage(ConfigFMTelralix config, Galviren.Classes.Config.ConfigDevice device)
        {
            return this.Config;
        }

        private void btnTest_Click(object sender, EventArgs e)
        {
            try
            {
                // The device is built from the grid's current object, so edits not yet saved are
                // the ones tested.
                var device = new FM4000Comm(this.Config);
                try
                {
                    // Only a true result shows a message; a false result shows nothing here, and
                    // exceptions from construction, the test or Dispose all reach the common
                    // handler below.
                    if (device.TestDevice())
                        GlobalGalviren.GalvirenMsg.ShowInfoBox(this, @"Test prebehol úspešne.");
                }
                finally
                {
                    // In the finally block the device object is released even when TestDevice
                    // throws.
                    device.Dispose();
                }
            }
            catch (Exception ex)
            {
                GlobalGalviren.HandleException(ex, true);
            }
        }
    }
}
