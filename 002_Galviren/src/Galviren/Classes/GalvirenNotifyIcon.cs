/*
 * Shows the application's state through one Windows tray icon. The icon, tooltip and balloon
 * messages change on the sale start, error and end events from GlobalGalviren.ServerManager, and
 * on the connection state of the active output devices. The icon is created on first access
 * through the NotifyIcon property; that call runs Initialize, which also hooks the sale events.
 * When GlobalGalviren.Embedded is set, the "G" icon resources and the Config.Embedded settings are
 * used instead of the standard ones. SetEmbedded attaches a GalvirenUserContextMenu, and other
 * code calls RefreshIcon and RefreshCM to show device readiness. Every tooltip change made through
 * NotifyIconText is shortened to stay under 64 characters.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Galviren.Classes.ProcessingData;
using Galviren.Classes.Device.ServerService;
using System.Linq;
using Galviren.Properties;

namespace Galviren.Classes
{
    [ComVisible(false)]
    public class GalvirenNotifyIcon : INotifyIcon
    {
        /// <summary>
        /// Stays null until Initialize runs. SetVisible and the exit handler read this field
        /// directly, so they never cause the icon to be created.
        /// </summary>
        private NotifyIcon notifyIcon;
        /// <summary>
        /// Set by SetEmbedded or through CM. While it is null, RefreshCM does nothing.
        /// </summary>
        private GalvirenUserContextMenu cm;

        public GalvirenNotifyIcon()
        {
            // The exit handler is hooked at construction, before any icon exists, and it checks
            // for null when it runs.
            Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
        }

        private void Application_ApplicationExit(object sender, EventArgs e)
        {
            if (notifyIcon != null)
            {
                // Hides the tray entry at exit so a stale icon does not stay in the notification
                // area after the process ends.
                notifyIcon.Visible = false;
            }
        }

        #region Properties
        public NotifyIcon NotifyIcon
        {
            get
            {
                // Lazy creation: the first read of this property, or of Icon, NotifyIconText or
                // ShowBalloonTip that use it, runs Initialize.
                if (notifyIcon == null)
                {
                    Initialize();
                }
                return notifyIcon;
            }
            // Assigning a non-null icon here means Initialize's null check is false from then on,
            // so the ServerManager sale handlers are attached only if Initialize ran while the
            // field was null.
            set { notifyIcon = value; }
        }
        public Icon Icon
        {
            get { return NotifyIcon.Icon; }
            set { NotifyIcon.Icon = value; }

        }
        public string NotifyIconText
        {
            get { return NotifyIcon.Text; }
            set
            {
                // With a null or empty value the tooltip falls back to the product name and short
                // version. Otherwise the value gets that line appended when there is room.
                // Example: a 40-character value plus a 20-character product line gives 40 + 1 + 20
                // = 61 characters, which is kept. With a 25-character product line the result is
                // 66, so the value alone is used.
                String toolText = value;
                if (string.IsNullOrEmpty(toolText))
                {
                    toolText = GlobalGalviren.ProductName + " " + GlobalGalviren.GalvirenShortVersion;
                }
                else
                {
                    // Only values under 50 characters get the product line appended.
                    if (toolText.Length < 50)
                    {
                        toolText = String.Format("{0}\n{1} {2}", value, GlobalGalviren.ProductName, GlobalGalviren.GalvirenShortVersion);
                        if (toolText.Length >= 64)
                        {
                            toolText = value;
                        }
                    }
                    // Any text still at 64 characters or more is cut to 59 characters plus "...",
                    // giving 62 characters.
                    if (toolText.Length >= 64)
                    {
                        toolText = toolText.Substring(0, 59) + "...";
                    }
                }
                NotifyIcon.Text = toolText;
            }
        }

        public GalvirenUserContextMenu CM
        {
            get { return cm; }
            set { cm = value; }
        }
        #endregion

        #region Public
        [ComVisible(false)]
        public delegate void NotifyHandler(string message);
        public event NotifyHandler Notify;
        public void Initialize()
        {
            // The sale handlers are subscribed only when the icon is first created, so repeated
            // calls reset the appearance without adding duplicate handlers.
            if (notifyIcon == null)
            {
                notifyIcon = new NotifyIcon();
                GlobalGalviren.ServerManager.EndSale += new Galviren.Classes.ProcessingData.ServerManager.EndSaleEventHandler(EndSale);
                GlobalGalviren.ServerManager.ErrorSale += new Galviren.Classes.ProcessingData.ServerManager.ErrorSaleEventHandler(ErrorSale);
                GlobalGalviren.ServerManager.StartSale += new Galviren.Classes.ProcessingData.ServerManager.StartSaleEventHandler(StartSale);
            }
            // Sets Text directly with the full version rather than through NotifyIconText, so this
            // text skips the length handling.
            notifyIcon.Text = GlobalGalviren.ProductName + " " + GlobalGalviren.GalvirenVersion;
            notifyIcon.Icon = GlobalGalviren.Embedded ? Resources.IcoGalvirenG : Resources.IcoGalviren;
            notifyIcon.BalloonTipTitle = GlobalGalviren.ProductName;
            notifyIcon.BalloonTipText = GlobalGalviren.ProductName;
            notifyIcon.BalloonTipIcon = ToolTipIcon.Info;
            // Visibility comes from the TryIcon setting of whichever configuration section
            // Embedded selects.
            notifyIcon.Visible = GlobalGalviren.Embedded ? GlobalGalviren.Config.Embedded.TryIcon : GlobalGalviren.Config.TryIcon;
        }
        public void StartSale(Bill bill)
        {
            // NonFiscal picks between the two message sets. The icon and tooltip are updated
            // through the instance held in GlobalGalviren.GalvirenNotifyIcon.
            string msg2 = bill.NonFiscal ? Resources.PrintingInProgress : Resources.PrintingBillInProgress;
            GlobalGalviren.GalvirenNotifyIcon.Icon = GlobalGalviren.Embedded ? Resources.InProgressG : Resources.InProgress;
            GlobalGalviren.GalvirenNotifyIcon.NotifyIconText = msg2;
            ShowBalloonTip(msg2, ToolTipIcon.Info);
        }

        public void ErrorSale(Bill bill, string message)
        {
            string msg2 = bill.NonFiscal ? Resources.PrintingFailed : Resources.PrintingBillFailed;
            Icon = GlobalGalviren.Embedded ? Resources.WarningG : Resources.Warning;
            // The tooltip joins the text and message with ": " and goes through the length
            // handling. The balloon puts the message on its own line and shows it as an error.
            GlobalGalviren.GalvirenNotifyIcon.NotifyIconText = msg2 + ": " + message;
            ShowBalloonTip(msg2 + "\n" + message, ToolTipIcon.Error);
        }

        public void EndSale(Bill bill)
        {
            string msg2 = bill.NonFiscal ? Resources.PrintingFinished : Resources.PrintingBillFinished;
            // Restores the normal icon. The tooltip text set by StartSale is left unchanged here.
            Icon = GlobalGalviren.Embedded ? Resources.IcoGalvirenG : Resources.IcoGalviren;
            ShowBalloonTip(msg2, ToolTipIcon.Info);
        }

        public void ShowBalloonTip(string message, ToolTipIcon iconType)
        {
            ShowBalloonTip(message, iconType, false);
        }

        public void ShowBalloonTip(string message, ToolTipIcon iconType, bool forceShowIgnoreConfig)
        {
            // Without the force flag, the BalloonEnabled setting of the active configuration
            // section can suppress the balloon.
            if (!forceShowIgnoreConfig)
            {
                if (GlobalGalviren.Embedded && !GlobalGalviren.Config.Embedded.BalloonEnabled)
                {
                    return;
                }
                if (!GlobalGalviren.Embedded && !GlobalGalviren.Config.BalloonEnabled)
                {
                    return;
                }
            }
            // The 10 is the timeout argument in milliseconds. The title is always the product
            // name.
            NotifyIcon.ShowBalloonTip(10, GlobalGalviren.ProductName, message, iconType);
        }

        public void SetEmbedded()
        {
            // The menu is built only once. SetFunctions(false) lays out its separators after
            // construction.
            if (CM == null)
            {
                CM = new GalvirenUserContextMenu();
                CM.SetFunctions(false);
            }
            // Each call adds another Click subscription to the icon.
            GlobalGalviren.GalvirenNotifyIcon.NotifyIcon.Click += new EventHandler(NotifiClick);
            NotifyIcon.ContextMenuStrip = cm.ContextMenu;
            // Passing true can still be overridden to false by the TryIcon setting in SetVisible.
            SetVisible(true);
        }

        public void NotifiClick(Object sender, EventArgs e)
        {
        }

        public void SetVisible(Boolean visible)
        {
            // Configuration can only veto showing the icon; a request to hide it is always
            // honored.
            if (GlobalGalviren.Embedded && !GlobalGalviren.Config.Embedded.TryIcon)
            {
                visible = false;
            }
            if (!GlobalGalviren.Embedded && !GlobalGalviren.Config.TryIcon)
            {
                visible = false;
            }
            // If the icon has not been created yet, the request is dropped rather than creating
            // it.
            if (notifyIcon != null)
            {
                notifyIcon.Visible = visible;
            }
        }

        public void RefreshCM(bool? deviceIsReady)
        {
            if (cm != null)
                cm.SetFunctions(deviceIsReady);
        }

        public void RefreshIcon(bool? deviceIsReady)
        {

            // Only devices whose configuration is Active are considered for the icon state and
            // tooltip text.
            var devicesToShow = GlobalGalviren.OutputDevices.Where(x => x.ConfigDevice.Active).ToList();
            bool isConnectOnDevices = false;
            if (null == deviceIsReady)
            {
                // With no explicit readiness, the state counts as connected if any active device
                // is connected. An empty device list gives false, so the warning icon is shown.
                isConnectOnDevices = devicesToShow.Any(x => x.DeviceState.DeviceConnected);
            }
            else
            {
                isConnectOnDevices = deviceIsReady.Value;
            }


            if (isConnectOnDevices)
            {
                Icon = GlobalGalviren.Embedded ? Resources.IcoGalvirenG : Resources.IcoGalviren;
                // An empty string makes NotifyIconText fall back to the product name and short
                // version.
                NotifyIconText = "";
            }
            else
            {
                Icon = GlobalGalviren.Embedded ? Resources.WarningG : Resources.Warning;
                // Shows the EventText of the first active disconnected device. If no such device
                // exists, for example when false is passed while all devices are connected,
                // FirstOrDefault yields null and the default product text is used.
                NotifyIconText = (devicesToShow.Where(x => !x.DeviceState.DeviceConnected).Select(x => x.DeviceState.EventText)).FirstOrDefault();
            }
        }


        #endregion Public


    }

}
