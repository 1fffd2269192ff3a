using System;
using System.Windows.Forms;

using Tools;
using System.ComponentModel;

namespace Galviren.Classes.Device.PayTermEcr
{
    public partial class UIPayTermEcrConfig : UserControl
    {
        /// <summary>
        /// Ovládací prvok pre konfiguráciu externého ECR zariadenia Pay Term.
        /// </summary>
        public UIPayTermEcrConfig()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Načíta nastavenia na stránku.
        /// </summary>
        /// <param name="config">Konfigurácia.</param>
        public void LoadPage(ConfigPayTermEcr config)
        {
            // The null check must come before GetType() below, which would otherwise throw on a
            // null config; a missing config is edited as a new default instance.
            if (config == null) // pred GetType() !
                config = new ConfigPayTermEcr();

            if (this.Parent != null)
                prgProperties.BackColor = this.Parent.BackColor; // PropertyGrid BC

            if (this.Parent != null)
                prgProperties.CommandsBackColor = this.Parent.BackColor; // PropertyGrid Commands BC

            // Registered for the config's runtime type before SelectedObject is set, so the grid
            // builds its property list with expandable nested properties.
            TypeDescriptor.AddProvider(new Tools.ComponentModel.Design.ExpandablePropertiesTypeDescriptionProvider(config.GetType()),
                config.GetType());

            if (config != null)
            {
                config.PropertyGrid = prgProperties;
                config.Refresh();
            }

            prgProperties.SelectedObject = config;
        }

        /// <summary>
        /// Uloží nastavenia do objektu.
        /// </summary>
        /// <param name="config">Konfigurácia.</param>
        public ConfigPayTermEcr SavePage(ConfigPayTermEcr config)
        {
            // Returns the same instance the grid edited in place, or null if the grid holds
            // another type.
            return prgProperties.SelectedObject as ConfigPayTermEcr;
        }

        #region Test
        /// <summary>
        /// Otestuje komunikáciu so zariadením.
        /// </summary>
        private void btnTest_Click_1(object sender, EventArgs e)
        {
            try
            {
                PayTermEcrDriver testingDevice = new PayTermEcrDriver(prgProperties.SelectedObject as ConfigPayTermEcr);
                try
                {
                    // A false result shows no message; only a successful test reports, and the
                    // port is closed in every case.
                    if (testingDevice.TestDevice())
                    {
                        // Refresh of config properties, if it has any related data for refresh.
                        testingDevice.Config.Refresh();
                        // Repaints the grid after the config refresh so values updated by the test
                        // become visible.
                        prgProperties.Refresh();

                        GlobalGalviren.GalvirenMsg.ShowInfoBox(this, "Test prebehol úspešne.");
                    }
                }
                finally
                {
                    // Closing port
                    if (testingDevice != null && testingDevice.SerialPort != null)
                        testingDevice.SerialPort.ClosePort(false);
                }
            }
            catch (System.IO.IOException ex)
            {
                GlobalGalviren.HandleException(ex, true);
            }
            catch (Exception ex)
            {
                GlobalGalviren.HandleException(ex, true);
            }
        }
        #endregion
    }
}
