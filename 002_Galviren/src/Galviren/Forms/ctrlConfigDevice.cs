/*
 * Edits the settings of one device. SetConfig loads a ConfigDevice into an active checkbox, a code
 * text box and one settings page per device kind. It then fills the type combo with EnumVal items,
 * each pairing a DeviceType with its page, and the list offered depends on embedded mode and
 * country. Picking a type shows only that type's page, because all pages fill the same panel.
 * GetConfig reads the type, active flag, codes and every page back into a ConfigDevice. Editing
 * the code raises ChangeDeviceCodeEvent and retitles the host tab page.
 */
using TorneLio;
using FM3000Driver;
using Galviren.Classes;
using Galviren.Classes.Config;
using Galviren.Classes.Device.CashPrinter;
using Galviren.Classes.Device.Display;
using Galviren.Classes.Device.EET;
using Galviren.Classes.Device.Elfp;
using Galviren.Classes.Device.FiskalPRO;
using Galviren.Classes.Device.Pegas;
using Galviren.Classes.Device.PayTermEcr;
using Galviren.Classes.Device.ServerService;
using Galviren.Controls;
using Galviren.Core;
using Galviren.Core.Logging;
using Galviren.Database;
using Galviren.Schema;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Tools.ComponentModel.Design;
using System.Windows.Forms;
namespace Galviren.Forms
{
    [ComVisible(false)]
    public partial class ctrlConfigDevice : UserControl
    {

        /// <summary>
        /// Device last passed to SetConfig; the parameterless GetConfig writes back into this same
        /// instance.
        /// </summary>
        ConfigDevice configDevice;
        public ctrlConfigDevice()
        {
            // Texts are replaced after InitializeComponent so the localized resources override the
            // designer's fixed captions.
            InitializeComponent();
            label2.Text = Galviren.Properties.Resources.DeviceControl_Type;  
            chkActive.Text = Galviren.Properties.Resources.DeviceControl_Active; 
            label3.Text = Galviren.Properties.Resources.DeviceControl_DeviceCode; 
            tt.SetToolTip(label3, Galviren.Properties.Resources.DeviceControl_DeviceCodeDesc);
            tt.SetToolTip(txtCode, Galviren.Properties.Resources.DeviceControl_DeviceCodeDesc);          
        }

        public ConfigDevice ConfigDevice
        {
            get { return configDevice; }
            set { configDevice = value; }
        }

        private void chkActive_CheckedChanged(object sender, EventArgs e)
        {
            // Disabling the panel disables every settings page at once, whichever one is visible.
            pnlDeviceConfig.Enabled = chkActive.Checked;
        }

        private void ConfigDevice_Load(object sender, EventArgs e)
        {

        }

        public void SetConfig(ConfigDevice device)
        {
            ConfigDevice = device;
            
            chkActive.Checked = device.Active;
            // Codes are joined with "; ", e.g. ["A","B"] becomes "A; B". Setting Text raises
            // txtCode_TextChanged, so the event and tab caption update during loading.
            txtCode.Text = GlobalGalviren.Join(device.Codes, "; ");

            pnlDeviceConfig.Enabled = chkActive.Checked;
            // Every page is loaded whatever the device type, so switching the type later shows a
            // page that is already filled. Cash printer and EET get a new default config when the
            // stored one is null.
            uiTelbetecRegConfig1.LoadPage(device.ConfigReqTelbetec);
            uiTelralixFMConfig1.LoadPage(device.ConfigFMTelralix);
            uiTelbetecFPConfig1.LoadPage(device.ConfigFPTelbetec);
            uiPOSClientConfig1.LoadPage(device.ConfigPOSClient);
            uiCashPrinterConfig1.LoadPage(device.ConfigCashPrinter ?? new CashPrinterConfig());
            uiDisplayConfig1.LoadPage(device.ConfigDisplay);
            uiPegasFM06Config1.LoadPage(device.ConfigPegasFM06);
            uiEETOnlineConfig.LoadPage(device.ConfigEETOnline ?? new EETOnlineConfig());
            uiFiskalPROConfig1.LoadPage(device.ConfigFiskalPRO);
            uiPayTermEcrConfig1.LoadPage(device.ConfigPayTermEcr);
            uiPayTermEcrConfig2.LoadPage(device.ConfigPayTermEcrTB);
            uiFiskalPROConfig2.LoadPage(device.ConfigPayFiskalPRO);            

            // Non carries no page, so selecting it leaves every page hidden in ShowDeviceConfigUI.
            var Non= new EnumVal(DeviceType.None, null);
            var fm4000= new  EnumVal(DeviceType.FM4000, uiTelralixFMConfig1);
            var telbetecReg= new  EnumVal(DeviceType.TelbetecReg, uiTelbetecRegConfig1);
            var telbetecFp= new  EnumVal(DeviceType.TelbetecFP, uiTelbetecFPConfig1);
            var cashPrinter= new  EnumVal(DeviceType.CashPrinter, uiCashPrinterConfig1);
            var display =new   EnumVal(DeviceType.Display, uiDisplayConfig1);
            var pegas =new   EnumVal(DeviceType.PegasFM06, uiPegasFM06Config1);
            var eet= new  EnumVal(DeviceType.EET, uiEETOnlineConfig);

            var fiskalPro =new   EnumVal(DeviceType.FiskalPRO, uiFiskalPROConfig1);
            var payTermEcr =new   EnumVal(DeviceType.PayTermEcr, uiPayTermEcrConfig1);
            var payTermEcrTB= new  EnumVal(DeviceType.PayTermEcrTB, uiPayTermEcrConfig2);
            var payFiskalPRO= new  EnumVal(DeviceType.PayFiskalPRO, uiFiskalPROConfig2);

            // All pages start hidden; only the page of the selected type is shown again below.
            uiTelbetecRegConfig1.Visible = uiTelralixFMConfig1.Visible = uiTelbetecFPConfig1.Visible = uiPOSClientConfig1.Visible =
                uiCashPrinterConfig1.Visible = uiDisplayConfig1.Visible = uiPegasFM06Config1.Visible =  uiEETOnlineConfig.Visible =
                uiFiskalPROConfig1.Visible = uiPayTermEcrConfig1.Visible = uiPayTermEcrConfig2.Visible = uiFiskalPROConfig2.Visible = false;

            cboDeviceType.Items.AddRange(new object[]{
                Non });

            // The POS server client type, and so its page, is offered only in embedded mode.
            if (GlobalGalviren.Embedded)
                cboDeviceType.Items.Add(new EnumVal(DeviceType.POSServerClient, uiPOSClientConfig1));

            // MatchCountry runs one of the two lists; cashPrinter and display appear in both,
            // while eet and payFiskalPRO appear only in the second.
            Country.MatchCountry(
                () => cboDeviceType.Items.AddRange(new object[]{
                    fm4000,
                    telbetecReg,
                    telbetecFp,
                    cashPrinter,
                    display,
                    pegas,
                    fiskalPro,
                    payTermEcr,
                    payTermEcrTB
                }),
                () => cboDeviceType.Items.AddRange(new object[]{
                    eet,
                    cashPrinter,
                    display,
                    payFiskalPRO
                }));

            // Defaults to None. If the stored type is not in the list built for this mode and
            // country, the selection stays None and all pages stay hidden.
            cboDeviceType.SelectedItem = Non;

            foreach (var item in cboDeviceType.Items)
            {
                if ((item as EnumVal).DeviceType == device.DeviceType)
                {
                    cboDeviceType.SelectedItem = item;

                    // Called explicitly as well as through SelectedIndexChanged, so the page is
                    // shown even if the selected index did not change.
                    ShowDeviceConfigUI();
                    break;
                }
            }
        }

       
       

        public ConfigDevice GetConfig()
        {
            // When SetConfig was never called, ConfigDevice is null and the overload creates a new
            // instance.
            return GetConfig(ConfigDevice);
        }

     

        public ConfigDevice GetConfig(ConfigDevice device)
        {
            if (device == null) device = new ConfigDevice();

            // Falls back to None when nothing is selected.
            device.DeviceType = cboDeviceType.SelectedItem is EnumVal ? ((EnumVal)cboDeviceType.SelectedItem).DeviceType : DeviceType.None;
            // A device is saved as active only with a real type, e.g. checked plus None saves
            // Active = false.
            device.Active = chkActive.Checked && (device.DeviceType != DeviceType.None);
            // Splits the text back into codes, the reverse of the Join in SetConfig.
            device.Codes = GlobalGalviren.SplitToString(txtCode.Text);
            
            // Every page is saved, not only the visible one, so settings for other types are kept.
            // The register page is saved without its previous value; some pages also receive the
            // device itself.
            device.ConfigFPTelbetec = uiTelbetecFPConfig1.SavePage(device.ConfigFPTelbetec);
            device.ConfigReqTelbetec = uiTelbetecRegConfig1.SavePage();
            device.ConfigFMTelralix = uiTelralixFMConfig1.SavePage(device.ConfigFMTelralix, device);
            device.ConfigPOSClient = uiPOSClientConfig1.SavePage(device.ConfigPOSClient);
            device.ConfigCashPrinter = uiCashPrinterConfig1.SavePage(device.ConfigCashPrinter, device);
            device.ConfigDisplay = uiDisplayConfig1.SavePage(device.ConfigDisplay);
            device.ConfigPegasFM06 = uiPegasFM06Config1.SavePage(device.ConfigPegasFM06);
            device.ConfigEETOnline = uiEETOnlineConfig.SavePage(device.ConfigEETOnline, device);
            device.ConfigFiskalPRO = uiFiskalPROConfig1.SavePage(device.ConfigFiskalPRO);
            device.ConfigPayTermEcr = uiPayTermEcrConfig1.SavePage(device.ConfigPayTermEcr);           
            device.ConfigPayTermEcrTB = uiPayTermEcrConfig2.SavePage(device.ConfigPayTermEcrTB);           
            device.ConfigPayFiskalPRO = uiFiskalPROConfig2.SavePage(device.ConfigPayFiskalPRO);           

            return device;
        }


        #region EnumVal

        /// <summary>
        /// Combo item: the device type plus the page that edits it, or null for None.
        /// </summary>
        class EnumVal
        {

            DeviceType deviceType;
            public EnumVal(DeviceType type, Control uiControl)
            {
                this.deviceType = type;
                UIControl = uiControl;
               
            }

            public DeviceType DeviceType
            {
                get { return deviceType; }
                set { deviceType = value; }
            }



            /// <summary>
            /// The combo shows the type's description from EnumTypeConverter instead of the enum
            /// name.
            /// </summary>
            public override string ToString()
            {
                return EnumTypeConverter.GetDescription(this.DeviceType);
            }
            public Control UIControl
            {
                get;
                set;
            }
        }

        #endregion

      
       
        /// <summary>
        /// Raised whenever the code text changes, carrying this control and the raw, unsplit text.
        /// </summary>
        public event ChangeDeviceCodeEventHandler ChangeDeviceCodeEvent;
        public delegate void ChangeDeviceCodeEventHandler(object sender, ChangeDeviceCodeEventArgs e);

        public class ChangeDeviceCodeEventArgs
        {
            public ctrlConfigDevice Device { get; set; }
            public string Code { get; set; }
        }

        /// <summary>
        /// Optional tab page whose caption follows the code text; left null, no caption is updated.
        /// </summary>
        public TabPage TabPageContainer { get; set; }

        private void cboDeviceType_SelectedIndexChanged(object sender, EventArgs e)
        {
            ShowDeviceConfigUI();
        }
        /// <summary>
        /// Makes the selected item's page visible and hides the pages of all others; items without
        /// a page are skipped. Items are compared by reference, and each must be an EnumVal.
        /// </summary>
        public void ShowDeviceConfigUI()
        {
            foreach (var item in cboDeviceType.Items)
            {
                var enumVal = (item as EnumVal);
                if (enumVal.UIControl != null && cboDeviceType.SelectedItem == item)
                {
                    enumVal.UIControl.Visible = true;
                }
                else if (enumVal.UIControl != null)
                {
                    enumVal.UIControl.Visible = false;
                }
            }

        }

        /// <summary>
        /// Runs on every edit, including the programmatic one in SetConfig.
        /// </summary>
        private void txtCode_TextChanged(object sender, EventArgs e)
        {
            if (ChangeDeviceCodeEvent != null)
                ChangeDeviceCodeEvent(this, new ChangeDeviceCodeEventArgs { Device = this, Code = txtCode.Text });

            if (this.TabPageContainer != null)
                this.TabPageContainer.Text = txtCode.Text;
        }
      
    }
}
