/*
 * Implements INotifyIcon with no effect: every getter returns null and every setter and method
 * does nothing, so sale start, error and end notices, balloon tips, visibility and device-state
 * refreshes all pass silently.
 */
using Microsoft.AspNet.SignalR.Client.Hubs;
using System;
using System.Drawing;
using Galviren.ServiceModel;
using Tools.Xml.Serialization;
using Ionic.Zlib;
using Ionic.Zip;
using System.Windows.Forms;
using Galviren.Properties;
using Galviren.Classes;

namespace Galviren.Classes
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class HugNotifyIcon : INotifyIcon
    {
        /// <summary>
        /// Callers must not rely on the NotifyIcon, Icon, text or menu getters, since each returns
        /// null even after a value is assigned.
        /// </summary>
        public NotifyIcon NotifyIcon
        {
            get { return null; }
            set {  }
        }

        public Icon Icon
        {
            get { return null; }
            set { }
        }

        public String NotifyIconText
        {
            get { return null; }
            set { }
        }

        public GalvirenUserContextMenu CM
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// Nothing is prepared, so Initialize can be called in any order relative to the other
        /// members.
        /// </summary>
        public void Initialize()
        {
        }

        public void StartSale(Bill bill)
        {
        }

        public void ErrorSale(Bill bill, string message)
        {
        }

        public void EndSale(Bill bill)
        {
        }

        public void ShowBalloonTip(String message, ToolTipIcon iconType)
        {
        }

        public void ShowBalloonTip(string message, ToolTipIcon iconType, bool forceShowIgnoreConfig)
        {
        }

        public void SetEmbedded()
        {
        }

        public void NotifiClick(object sender, EventArgs e)
        {
        }

        public void SetVisible(bool visible)
        {
        }

        public void RefreshCM(bool? deviceIsReady)
        {
        }

        public void RefreshIcon(bool? deviceIsReady)
        {
        }
    }
 }
