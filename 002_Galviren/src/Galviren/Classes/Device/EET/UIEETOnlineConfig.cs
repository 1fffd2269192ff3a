using System;
using System.Runtime.InteropServices;
using Galviren.Classes.Device.CashPrinter;

namespace Galviren.Classes.Device.EET
{
    /// <summary>
    /// Stránka nastavení EET: stránka účtenkovej tlačiarne, ktorej test najprv overí certifikát
    /// u služby EET (EETOnline.TestCert) a potom otestuje tlačiareň.
    /// </summary>
    [ComVisible(false)]
    public class UIEETOnlineConfig : UICashPrinterConfig
    {
        public override void Button1Click()
        {
            var config = PropertyGrid.SelectedObject as EETOnlineConfig;
            if (config != null && config.OnlineMode != EETOnlineMode.Disabled)
            {
                try
                {
                    new EETOnline(config).TestCert();
                }
                catch (Exception ex)
                {
                    GlobalGalviren.GalvirenMsg.ShowErrorBox(this, ex.Message);
                    return;
                }
            }
            base.Button1Click();
        }
    }
}
