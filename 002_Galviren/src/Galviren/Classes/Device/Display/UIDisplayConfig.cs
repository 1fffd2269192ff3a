/*
 * Edits a ConfigDisplay in a property grid and lets the user test the configured display. LoadPage
 * registers a type description provider for the config's type, hands the grid to the config
 * through IDynamicAttributeManager, then selects it. SavePage returns the grid's selected object
 * rather than its argument. The test button builds a Display from that object and, if the device
 * answers, writes a message and the time.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Galviren.Classes.Device.Display;
using System.ComponentModel.Design;
using System.ComponentModel;
using Tools.ComponentModel.Design;
using Tools.Windows.Forms;

namespace Galviren.Classes.Device.Display
{

    public class VFDDemoEditor : CollectionEditor
    {
        public VFDDemoEditor(Type type)
            : base(type)
        {
        }
        public override object EditValue(ITypeDescriptorContext context,
           IServiceProvider provider, object value)
        {
            // The cast yields null when the edited instance is not a ConfigDisplay.
            UIVFDDemoEditor UI = new UIVFDDemoEditor(context.Instance as ConfigDisplay);
            UI.ShowDialog();
            // The incoming value is returned unchanged.
            return value;
        }
    }
    [ComVisibleAttribute(false)]
    public partial class UIDisplayConfig : UserControl
    {

        public UIDisplayConfig()
        {
            InitializeComponent();
            btnTest.Text = Properties.Resources.Button_CommunicationTest;
        }

        public void LoadPage(ConfigDisplay config)
        {
            // A null config becomes a default one, so the grid always has an object.
            if (config == null)
                config = new ConfigDisplay();

            // Grid colors follow the parent only once the control is parented; otherwise the
            // designer colors stay.
            if (this.Parent != null) prgProperties.BackColor = this.Parent.BackColor;
            if (this.Parent != null) prgProperties.CommandsBackColor = this.Parent.BackColor;


            // Attributinterface implementieren
            TypeDescriptor.AddProvider(new ExpandablePropertiesTypeDescriptionProvider(config.GetType()), config.GetType());


            // Propertygrid zuordnen und neuzeichnen der Parameter
            if (config != null)
            {
                ((IDynamicAttributeManager)config).PropertyGrid = prgProperties;
                ((IDynamicAttributeManager)config).Refresh();
            }

            // Selected last, after the provider and grid attachment, so the grid reads properties
            // through the added provider.
            prgProperties.SelectedObject = config;
        }


        public ConfigDisplay SavePage(ConfigDisplay config)
        {
            
            // Null when the grid holds no ConfigDisplay.
            return prgProperties.SelectedObject as ConfigDisplay;
            
        }


        private void btnTest_Click(object sender, EventArgs e)
        {
            try
            {
                Display display = new Display(prgProperties.SelectedObject as ConfigDisplay);
                try
                {
                    bool status = display.TestDevice();

                    // A false status shows nothing.
                    if (status)
                    {
                        display.DisplayText(1, Properties.Resources.Display_TestCommunicationText);
                        // The time prints as 24-hour text, such as 14:05:09.
                        display.DisplayText(21, System.DateTime.Now.ToString("HH:mm:ss"));
                        GlobalGalviren.GalvirenMsg.ShowInfoBox(this, Properties.Resources.Display_TestSuccess);
                    }
                }
                finally
                {
                    // The port is closed whether the test succeeds or throws.
                    if (display != null && display.SerialPort != null)
                        display.SerialPort.ClosePort(false);
                }
            }
            catch (Exception ex)
            {
                // Failures from construction, testing or closing end up here as an error box.
                GlobalGalviren.GalvirenMsg.ShowErrorBox(this, ex.Message);
            }
        }
    }
}
