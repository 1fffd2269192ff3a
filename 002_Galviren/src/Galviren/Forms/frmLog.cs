/*
 * Shows the lines ServerManager has logged since start in a monospace list and appends new ones
 * whenever ServerManager raises ActionLogged. The constructor first copies LogLines and then
 * subscribes. OnFormClosed unsubscribes so no further lines are delivered to a closed form. The
 * list is trimmed from the front to ServerManager.MaxLogLines, and the window bounds are read from
 * and saved back to ConfigStyle.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Galviren.Classes;
using Galviren.Classes.ProcessingData;
using Galviren.Properties;

namespace Galviren.Forms
{
    /// <summary>
    /// Vypis udalosti zaznamenanych od startu (ServerManager.LogLines); nove riadky pribudaju priebezne.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class frmLog : GalvirenForm
    {
        private ListBox lstLog;

        public frmLog()
        {
            InitializeComponent();
            LoadIcon();
            this.Text = Resources.MenuLogs;
            LoadStyles();
            lstLog.Items.AddRange(GlobalGalviren.ServerManager.LogLines.Cast<object>().ToArray());
            // Scrolling waits for Shown, when the list has its displayed size.
            Shown += (s, e) => ScrollToEnd();
            GlobalGalviren.ServerManager.ActionLogged += ServerManager_ActionLogged;
        }

        private void InitializeComponent()
        {
            this.lstLog = new ListBox();
            this.SuspendLayout();
            this.lstLog.Dock = DockStyle.Fill;
            this.lstLog.HorizontalScrollbar = true;
            this.lstLog.IntegralHeight = false;
            this.lstLog.Font = new Font(FontFamily.GenericMonospace, 9F);
            this.ClientSize = new Size(700, 400);
            this.Controls.Add(this.lstLog);
            this.Name = "frmLog";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }

        void ServerManager_ActionLogged(string line)
        {
            // Lines raised before the handle exists or after disposal are dropped, since
            // BeginInvoke needs a live handle.
            if (IsDisposed || !IsHandleCreated)
                return;
            if (InvokeRequired)
            {
                // For a call from another thread, the line is re-posted to the UI thread without
                // waiting for it to be handled.
                BeginInvoke(new Action<string>(ServerManager_ActionLogged), line);
                return;
            }
            lstLog.Items.Add(line);
            while (lstLog.Items.Count > ServerManager.MaxLogLines)
                lstLog.Items.RemoveAt(0);
            ScrollToEnd();
        }

        void ScrollToEnd()
        {
            // Shows the last full page of rows. For example, 100 items, a 400 px height and 16 px
            // rows give TopIndex 100 - 25 = 75. Math.Max(1, ...) avoids dividing by zero.
            lstLog.TopIndex = Math.Max(0, lstLog.Items.Count - lstLog.ClientSize.Height / Math.Max(1, lstLog.ItemHeight));
        }

        void LoadStyles()
        {
            var style = GlobalGalviren.ConfigStyle;
            if (style.LogsSize != null)
                Size = style.LogsSize.Value;
            // The saved location is used only if the window rectangle placed there overlaps some
            // screen's working area.
            if (style.LogsLocation != null && Screen.AllScreens.Any(x => x.WorkingArea.IntersectsWith(new Rectangle(style.LogsLocation.Value, Size))))
            {
                StartPosition = FormStartPosition.Manual;
                Location = style.LogsLocation.Value;
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            GlobalGalviren.ServerManager.ActionLogged -= ServerManager_ActionLogged;
            try
            {
                if (WindowState == FormWindowState.Normal)
                {
                    GlobalGalviren.ConfigStyle.LogsSize = Size;
                    GlobalGalviren.ConfigStyle.LogsLocation = Location;
                    GlobalGalviren.ConfigStyle.Save();
                }
            }
            catch (Exception ex)
            {
                GlobalGalviren.HandleException(ex, false);
            }
            base.OnFormClosed(e);
        }
    }
}
