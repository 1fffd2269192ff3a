/*
 * Declares a tray-icon contract built on the Windows Forms NotifyIcon: sale start, error and end
 * callbacks that take a Bill, balloon tips, visibility, and refreshes of the context menu and
 * icon.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galviren.Classes
{
    public interface INotifyIcon
    {
        NotifyIcon NotifyIcon { get; set; }
        Icon Icon { get; set; }
        string NotifyIconText { get; set; }
        GalvirenUserContextMenu CM { get; set; }

        void Initialize();
        void StartSale(Bill bill);
        void ErrorSale(Bill bill, string message);
        void EndSale(Bill bill);
        void ShowBalloonTip(string message, ToolTipIcon iconType);
        /// <summary>
        /// This overload adds a flag whose name says it shows the tip regardless of configuration.
        /// </summary>
        void ShowBalloonTip(string message, ToolTipIcon iconType, bool forceShowIgnoreConfig);
        void SetEmbedded();
        /// <summary>
        /// Has the (object, EventArgs) shape of EventHandler, so it can be subscribed to a click
        /// event directly.
        /// </summary>
        void NotifiClick(object sender, EventArgs e);
        void SetVisible(bool visible);
        void RefreshCM(bool? deviceIsReady);
        void RefreshIcon(bool? deviceIsReady);
    }
}
