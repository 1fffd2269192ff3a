/*
 * A settings page that shows a ConfigFiskalPRO in a property grid and runs a communication test
 * against the device. LoadPage must run first. It binds the configuration to the grid, gives the
 * configuration a reference to the grid, and registers a type description provider for the
 * configuration's type. SavePage returns whatever object the grid currently holds. The test button
 * builds a FiskalPRODriver from that same grid object, so unsaved edits are what the test uses.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Galviren.Classes.Device.FiskalPRO
{
    /// <summary>
    /// Stránka nastavení FiskalPRO (fiškálna tlačiareň aj platobný terminál PayFiskalPRO).
    /// </summary>
    [ComVisible(false)]
    public class UIFiskalPROConfig : UserControl
    {
        private Tools.Windows.Forms.PropertyGrid prgProperties;
        private Button btnTest;

        public UIFiskalPROConfig()
        {
            InitializeComponent();
            btnTest.Text = Properties.Resources.Button_CommunicationTest;
        }

        public void LoadPage(ConfigFiskalPRO config)
        {
            // Chýbajúca konfigurácia sa edituje ako nová (pred GetType()).
            if (config == null)
                config = new ConfigFiskalPRO();

            // The grid takes the parent's background only when the control is already parented;
            // otherwise it keeps the designer colour.
            if (this.Parent != null) prgProperties.BackColor = this.Parent.BackColor;
            if (this.Parent != null) prgProperties.CommandsBackColor = this.Parent.BackColor;

            // The provider is registered before SelectedObject is set, so the grid reads the type
            // with this provider already in place.
            TypeDescriptor.AddProvider(new Tools.ComponentModel.Design.ExpandablePropertiesTypeDescriptionProvider(config.GetType()), config.GetType());
            config.PropertyGrid = prgProperties;
            config.Refresh();
            prgProperties.SelectedObject = config;
        }

        public ConfigFiskalPRO SavePage(ConfigFiskalPRO config)
        {
            return prgProperties.SelectedObject as ConfigFiskalPRO;
        }

        private void btnTest_Click(object sender, EventArgs e)
        {
            try
            {
                var device = new FiskalPRODriver(prgProperties.SelectedObject as ConfigFiskalPRO);
                try
                {
                    // A false result shows no message here; any exception goes to HandleException.
                    if (device.TestDevice())
                    {
                        // Test môže načítať verziu protokolu a výrobné číslo do konfigurácie.
                        device.Config.Refresh();
                        prgProperties.Refresh();
                        GlobalGalviren.GalvirenMsg.ShowInfoBox(this, Properties.Resources.CashPrinter_TestSuccess);
                    }
                }
                finally
                {
                    // Runs whether the test passed, returned false or threw, so the page's test
                    // does not leave the COM port held open.
                    if (device.SerialPort != null)
                        device.SerialPort.ClosePort(false);
                }
            }
            catch (Exception ex)
            {
                GlobalGalviren.HandleException(ex, true);
            }
        }

        private void InitializeComponent()
        {
            this.prgProperties = new Tools.Windows.Forms.PropertyGrid();
            this.btnTest = new Button();
            this.SuspendLayout();
            this.prgProperties.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.prgProperties.CommandsBackColor = System.Drawing.SystemColors.Control;
            this.prgProperties.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.prgProperties.Location = new System.Drawing.Point(0, 0);
            this.prgProperties.Margin = new Padding(4);
            this.prgProperties.Name = "prgProperties";
            this.prgProperties.PropertySort = PropertySort.Categorized;
            this.prgProperties.Size = new System.Drawing.Size(348, 241);
            this.prgProperties.TabIndex = 1;
            this.btnTest.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnTest.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnTest.Location = new System.Drawing.Point(4, 249);
            this.btnTest.Margin = new Padding(4);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new System.Drawing.Size(100, 28);
            this.btnTest.TabIndex = 2;
            this.btnTest.UseVisualStyleBackColor = true;
            this.btnTest.Click += new EventHandler(this.btnTest_Click);
            this.AutoScaleMode = AutoScaleMode.Inherit;
            this.Controls.Add(this.btnTest);
            this.Controls.Add(this.prgProperties);
            this.Margin = new Padding(4);
            this.Name = "UIFiskalPROConfig";
            this.Size = new System.Drawing.Size(351, 281);
            this.ResumeLayout(false);
        }
    }
}
