/*
 * A modal property editor that switches the payments registration on the device behind a
 * ConfigFPTelbetec being edited. It opens an Elfp connection from that config. On protocol 50 it
 * reads the current flag and asks the user to flip it, then has the config reload its payments
 * state from the device. The connection is closed in every case, and the config's PaymentsMode is
 * returned as the new property value.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.InteropServices;

namespace Galviren.Classes.Device.Elfp
{
    /// <summary>
    /// Editor "Evidencia platidiel": prečíta stav evidencie platidiel z EFoxu a po potvrdení
    /// ho prepne (len protokol 50, firmware od 3.078).
    /// </summary>
    [ComVisible(false)]
    public class UIElfpPaymentsEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Without a ConfigFPTelbetec instance there is no device to reach, so the edited value
            // is returned unchanged.
            var config = context == null ? null : context.Instance as ConfigFPTelbetec;
            if (config == null)
                return value;
            try
            {
                Elfp elfp = new Elfp(config);
                try
                {
                    if (elfp.IsProtocol50)
                    {
                        bool state = elfp.PaymentsRegistration;
                        if (GlobalGalviren.GalvirenMsg.ShowQuestionBox(state
                            ? "Evidencia platidiel je zapnutá. Chcete ju vypnúť?"
                            : "Evidencia platidiel je vypnutá. Chcete ju zapnúť?"))
                            elfp.PaymentsRegistration = !state;
                    }
                    // This runs for every protocol, so the config is refreshed even when nothing
                    // was toggled.
                    config.LoadPaymentsState(elfp);
                }
                finally
                {
                    if (elfp.Comm != null)
                        elfp.Comm.Close();
                }
            }
            catch (Exception ex)
            {
                GlobalGalviren.HandleException(ex);
            }
            // After a handled exception this still returns whatever PaymentsMode the config holds,
            // which may be unchanged.
            return config.PaymentsMode;
        }
    }
}
