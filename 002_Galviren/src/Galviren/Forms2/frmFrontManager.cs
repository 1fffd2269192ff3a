/*
 * Runs the main window, which lists active servers and devices with their state. It offers start,
 * stop, settings, log and exit commands from a toolbar and from the tray icon menu. The
 * constructor creates the handle and posts StartManager, so first-run saving, log start and the
 * AutoRun start happen only once the message loop runs. A one-second timer calls RefreshState
 * while the form is visible, and each command also refreshes when it finishes. A user close only
 * hides the window while the tray icon is visible. A real close, set by exitApplication or another
 * close reason, stops the servers and disposes the devices.
 */
namespace Galviren.Forms2 {
    using System;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using Galviren.Classes;
    using Galviren.Classes.Config;
    using Galviren.Classes.ProcessingData;
    using Galviren.Forms;
    using Galviren.Properties;

    /// <summary>
    /// Hlavny formular: stav serverov a zariadeni, ikona v liste s menu, spustenie a zastavenie serverov,
    /// nastavenia za heslom administratora a vypis udalosti. Zatvorenie okna ho len skryje do listy.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class frmFrontManager : GalvirenForm {
        /// <summary>
        /// Set from the -min start option. SetVisibleCore reads it on the first show and then
        /// clears it, so later shows behave normally.
        /// </summary>
        private bool minimalizeMode;
        /// <summary>
        /// Set only by ExitApplication, so that OnFormClosing does a real close instead of hiding
        /// to the tray.
        /// </summary>
        private bool exitApplication;
        /// <summary>
        /// Blocks a second ShowSettings call, for example from the tray menu, while ChangeSettings
        /// is still running.
        /// </summary>
        private bool settingsOpen;
        private ListView lvState;
        private FlowLayoutPanel pnlTools;
        private ImageButton ibtnSettings;
        private ImageButton ibtnLogs;
        private ImageButton ibtnStart;
        private ImageButton ibtnStop;
        private ImageButton ibtnExit;
        private ToolStripMenuItem mnuStart;
        private ToolStripMenuItem mnuStop;
        private Timer tmrRefresh;

        /// <param name="minimalizeMode">Spustenie len v liste (parameter -min).</param>
        public frmFrontManager(bool minimalizeMode) {
            this.minimalizeMode = minimalizeMode;
            InitializeComponent();
            LoadIcon();
            Text = GlobalGalviren.ProductName + " " + GlobalGalviren.GalvirenVersion;
            LoadStyles();
            InitializeNotifyIcon();
            // Activation is posted with BeginInvoke so it runs on the UI thread whatever thread
            // raises ParentFormFocus. A hidden form is not brought up.
            GlobalGalviren.ParentFormFocus += (s, e) => { if (IsHandleCreated) BeginInvoke(new MethodInvoker(() => { if (Visible) Activate(); })); };
            // Servery sa spustia az v beziacej slucke sprav, teda po nastaveni parametrov -debug a -update.
            CreateHandle();
            // BeginInvoke needs the handle created just above.
            BeginInvoke(new MethodInvoker(StartManager));
        }

        #region Zobrazenie a ukoncenie
        void ShowFront() {
            Show();
            // Restores a minimized window before Activate, because Show does not change
            // WindowState.
            if (WindowState == FormWindowState.Minimized) {
                WindowState = FormWindowState.Normal;
            }
            Activate();
        }

        void ExitApplication() {
            // Must be set before Close so that OnFormClosing skips the hide-to-tray branch.
            exitApplication = true;
            Close();
        }
        #endregion

        #region Inicializacia
        /// <summary>
        /// Start and Stop are wired to RunServerCommand with true and false. Their enabled state is
        /// set later by RefreshServerButtons, not here.
        /// </summary>
        private void InitializeComponent() {
            this.pnlTools = new FlowLayoutPanel();
            this.ibtnSettings = new ImageButton();
            this.ibtnLogs = new ImageButton();
            this.ibtnStart = new ImageButton();
            this.ibtnStop = new ImageButton();
            this.ibtnExit = new ImageButton();
            this.lvState = new ListView();
            this.tmrRefresh = new Timer();
            this.pnlTools.SuspendLayout();
            this.SuspendLayout();

            var buttons = new[] { this.ibtnSettings, this.ibtnLogs, this.ibtnStart, this.ibtnStop, this.ibtnExit };
            var texts = new[] { Resources.Settings, Resources.MenuLogs, Resources.CommandServerStart, Resources.CommandServerStop, Resources.CommandAppExit };
            var images = new Image[] { Resources.settings3_32x32, null, null, null, Resources.quit_32x32 };
            for (int i = 0; i < buttons.Length; i++) {
                buttons[i].BackColor = Color.FromArgb(81, 145, 207);
                buttons[i].ButtonImage = images[i];
                buttons[i].ButtonText = texts[i];
                buttons[i].ToolTip = texts[i];
                buttons[i].Margin = new Padding(4);
                buttons[i].Size = new Size(images[i] != null ? 150 : 120, 36);
                buttons[i].TabIndex = i;
            }
            this.ibtnSettings.ButtonClick += (s, e) => ShowSettings();
            this.ibtnLogs.ButtonClick += (s, e) => ShowLogs();
            this.ibtnStart.ButtonClick += (s, e) => RunServerCommand(true);
            this.ibtnStop.ButtonClick += (s, e) => RunServerCommand(false);
            this.ibtnExit.ButtonClick += (s, e) => ExitApplication();

            this.pnlTools.BackColor = Color.FromArgb(81, 145, 207);
            this.pnlTools.Dock = DockStyle.Top;
            this.pnlTools.Height = 48;
            this.pnlTools.Padding = new Padding(4, 2, 4, 2);
            this.pnlTools.Controls.AddRange(buttons);

            this.lvState.Dock = DockStyle.Fill;
            this.lvState.View = View.Details;
            this.lvState.FullRowSelect = true;
            this.lvState.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.lvState.Columns.Add("Názov", 220);
            this.lvState.Columns.Add("Stav", 500);
            this.lvState.TabIndex = 10;

            this.tmrRefresh.Interval = 1000;
            this.tmrRefresh.Tick += (s, e) => RefreshState();

            this.ClientSize = new Size(760, 320);
            this.Controls.Add(this.lvState);
            this.Controls.Add(this.pnlTools);
            this.MinimumSize = new Size(400, 200);
            this.Name = "frmFrontManager";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.pnlTools.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Ikona v liste: menu zariadeni a Servis z GalvirenUserContextMenu, za nimi polozky hlavneho formulara.
        /// </summary>
        void InitializeNotifyIcon() {
            var notifyIcon = GlobalGalviren.GalvirenNotifyIcon;
            notifyIcon.Initialize();
            // Without a NotifyIcon no tray menu is built and mnuStart stays null. TrayIconVisible
            // is then false, so closing the window ends the application instead of hiding it.
            if (notifyIcon.NotifyIcon == null) {
                return;
            }
            // An existing menu is reused, and the form's items are appended after its entries.
            var cm = notifyIcon.CM ?? new GalvirenUserContextMenu();
            notifyIcon.CM = cm;
            var mnuShow = new ToolStripMenuItem(Resources.CommandAppMax, null, (s, e) => ShowFront());
            mnuShow.Font = new Font(mnuShow.Font, FontStyle.Bold);
            mnuStart = new ToolStripMenuItem(Resources.CommandServerStart, null, (s, e) => RunServerCommand(true));
            mnuStop = new ToolStripMenuItem(Resources.CommandServerStop, null, (s, e) => RunServerCommand(false));
            cm.ContextMenu.Items.AddRange(new ToolStripItem[] {
                new ToolStripSeparator(),
                mnuShow,
                new ToolStripMenuItem(Resources.Settings, null, (s, e) => ShowSettings()),
                mnuStart,
                mnuStop,
                new ToolStripSeparator(),
                new ToolStripMenuItem(Resources.CommandAppExit, null, (s, e) => ExitApplication())});
            // Start and Stop enabled states are recalculated on each menu opening, because the
            // refresh timer runs only while the form is visible.
            cm.ContextMenu.Opening += (s, e) => RefreshServerButtons();
            notifyIcon.NotifyIcon.ContextMenuStrip = cm.ContextMenu;
            notifyIcon.NotifyIcon.DoubleClick += (s, e) => ShowFront();
        }

        bool TrayIconVisible {
            get {
                var notifyIcon = GlobalGalviren.GalvirenNotifyIcon.NotifyIcon;
                // Both checks matter. Hiding the form while the icon is missing or hidden would
                // leave no way back to it.
                return notifyIcon != null && notifyIcon.Visible;
            }
        }

        /// <summary>
        /// Prve spustenie zapise predvolenu konfiguraciu; pri AutoRun sa spustia servery.
        /// </summary>
        void StartManager() {
            try {
                var config = GlobalGalviren.Config;
                // The flag is cleared and saved only after a successful load. After a failed load
                // nothing is saved here.
                if (config.IsFirstRun && !config.LoadFailed) {
                    config.IsFirstRun = false;
                    config.Save();
                }
                GlobalGalviren.ServerManager.StartLog();
                if (config.AutoRun) {
                    RunServerCommand(true);
                }
            } catch (Exception ex) {
                GlobalGalviren.HandleException(ex, true);
            }
            // Runs even after an exception, so the list shows whatever did start.
            RefreshState();
        }
        #endregion

        #region Akcie
        void RunServerCommand(bool start) {
            try {
                Cursor = Cursors.WaitCursor;
                odpoved answer = start ? GlobalGalviren.ServerManager.StartServer() : GlobalGalviren.ServerManager.StopServer();
                // A null answer, or an error without text, shows nothing.
                if (answer != null && answer.IsError && !string.IsNullOrEmpty(answer.Message)) {
                    GlobalGalviren.GalvirenMsg.ShowErrorBox(answer.Message);
                }
            } catch (Exception ex) {
                GlobalGalviren.HandleException(ex, true);
            } finally {
                Cursor = Cursors.Default;
                RefreshState();
            }
        }

        /// <summary>
        /// Nastavenia za heslom administratora; ulozena konfiguracia sa prevezme a servery sa spustia znova.
        /// </summary>
        void ShowSettings() {
            // An already open frmConfig2 is brought forward instead of starting another settings
            // session.
            var openForm = Application.OpenForms.OfType<frmConfig2>().FirstOrDefault();
            if (openForm != null) {
                openForm.Activate();
                return;
            }
            if (settingsOpen) {
                return;
            }
            settingsOpen = true;
            try {
                // While the window is hidden in the tray, null is passed as the owner. Any
                // non-null result from ChangeSettings makes the tray icon visible.
                if (GlobalGalviren.ServerManager.ChangeSettings(Visible ? this : null, null) != null) {
                    GlobalGalviren.GalvirenNotifyIcon.SetVisible(true);
                }
            } catch (Exception ex) {
                GlobalGalviren.HandleException(ex, true);
            } finally {
                settingsOpen = false;
                RefreshState();
            }
        }

        void ShowLogs() {
            // An open log window is reused, so this path creates at most one frmLog.
            var frm = Application.OpenForms.OfType<frmLog>().FirstOrDefault() ?? new frmLog();
            frm.Show();
            frm.Activate();
        }

        void RefreshServerButtons() {
            // Start stays enabled while any server is stopped, and Stop while any server runs.
            // With one of two servers running, both are enabled.
            ibtnStart.Enabled = !GlobalGalviren.AllServersAreRunning;
            ibtnStop.Enabled = GlobalGalviren.AnyServerIsRunning;
            // mnuStart is null when no tray icon was created.
            if (mnuStart != null) {
                mnuStart.Enabled = ibtnStart.Enabled;
                mnuStop.Enabled = ibtnStop.Enabled;
            }
        }

        /// <summary>
        /// Riadok pre kazdy aktivny server a kazde zariadenie; chybove stavy su cervene.
        /// </summary>
        void RefreshState() {
            try {
                RefreshServerButtons();
                // Servers come first, then devices. Each row carries a Name, a State text and an
                // Ok flag that picks the colour.
                var rows = GlobalGalviren.ServerManager.AllServers.Where(x => x.IsActive)
                    .Select(x => new { Name = x.ServerState.ServerType.ToString(), State = x.ServerState.EventText, Ok = x.ServerState.ServerIsRunning })
                    .Concat(GlobalGalviren.OutputDevices.Where(x => x.ConfigDevice.Active)
                    .Select(x => new { Name = GlobalGalviren.Join(x.ConfigDevice.Codes, ", ") + " (" + x.GetDeviceName() + ")", State = x.DeviceState.EventText, Ok = x.DeviceState.DeviceConnected }))
                    .ToList();
                lvState.BeginUpdate();
                // Existing items are rewritten in place, and only surplus items are removed or
                // missing ones added. For example, 5 items and 3 rows remove the last 2 and
                // rewrite the first 3.
                while (lvState.Items.Count > rows.Count) {
                    lvState.Items.RemoveAt(lvState.Items.Count - 1);
                }
                for (int i = 0; i < rows.Count; i++) {
                    var item = i < lvState.Items.Count ? lvState.Items[i] : lvState.Items.Add(new ListViewItem(new[] { "", "" }));
                    item.SubItems[0].Text = rows[i].Name;
                    item.SubItems[1].Text = rows[i].State;
                    item.ForeColor = rows[i].Ok ? SystemColors.WindowText : Color.Red;
                }
                lvState.EndUpdate();
            } catch (Exception ex) {
                // The timer stops on failure so the same error is not reported every second. It
                // restarts on the next change to visible.
                tmrRefresh.Enabled = false;
                GlobalGalviren.HandleException(ex, false);
            }
        }
        #endregion

        #region Zobrazenie a styly
        protected override void SetVisibleCore(bool value) {
            // Pri -min sa formular prvy raz nezobrazi; bez ikony v liste sa aspon minimalizuje.
            if (minimalizeMode) {
                minimalizeMode = false;
                // Type.GetType for Mono.Runtime returns null outside Mono, and there the first
                // show is simply cancelled.
                if (TrayIconVisible && Type.GetType("Mono.Runtime") == null) {
                    value = false;
                } else if (TrayIconVisible) {
                    // Mono spusta casovace (Timer) az po prvom zobrazeni hlavneho formulara: zobrazi sa minimalizovany a hned skryje.
                    WindowState = FormWindowState.Minimized;
                    BeginInvoke(new MethodInvoker(Hide));
                } else {
                    // Without a visible tray icon the window must still appear, so it opens
                    // minimized.
                    WindowState = FormWindowState.Minimized;
                }
            }
            base.SetVisibleCore(value);
        }

        protected override void OnVisibleChanged(EventArgs e) {
            base.OnVisibleChanged(e);
            // No periodic refresh happens while the window is hidden.
            tmrRefresh.Enabled = Visible;
            if (Visible) {
                RefreshState();
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e) {
            // Bounds are saved before the hide check, so they are kept even when closing only
            // hides the window.
            SaveStyles();
            // Zatvorenie okna uzivatelom ho len skryje do listy; aplikacia sa ukonci cez Ukoncit alebo APP_EXIT.
            if (!exitApplication && e.CloseReason == CloseReason.UserClosing && TrayIconVisible) {
                e.Cancel = true;
                Hide();
                return;
            }
            base.OnFormClosing(e);
            // Mono pri Application.Exit (APP_EXIT) vyvola len FormClosing, preto sa servery zastavuju tu.
            if (!e.Cancel) {
                tmrRefresh.Enabled = false;
                try {
                    // An exception here goes to HandleException and does not cancel the close.
                    GlobalGalviren.ServerManager.StopServer();
                    GlobalGalviren.DisposeOutputDevices();
                } catch (Exception ex) {
                    GlobalGalviren.HandleException(ex, false);
                }
            }
        }

        void LoadStyles() {
            try {
                var style = GlobalGalviren.ConfigStyle;
                if (style.FrontSize != null) {
                    Size = style.FrontSize.Value;
                }
                // Poloha sa obnovi len ak je okno aspon ciastocne na niektorej obrazovke.
                if (style.FrontLocation != null && Screen.AllScreens.Any(x => x.WorkingArea.IntersectsWith(new Rectangle(style.FrontLocation.Value, Size)))) {
                    StartPosition = FormStartPosition.Manual;
                    Location = style.FrontLocation.Value;
                }
            } catch (Exception ex) {
                GlobalGalviren.HandleException(ex, false);
            }
        }

        void SaveStyles() {
            try {
                // Bounds are stored only when the window is visible and normal, so a window closed
                // while minimized keeps its last saved bounds.
                if (Visible && WindowState == FormWindowState.Normal) {
                    GlobalGalviren.ConfigStyle.FrontSize = Size;
                    GlobalGalviren.ConfigStyle.FrontLocation = Location;
                    GlobalGalviren.ConfigStyle.Save();
                }
            } catch (Exception ex) {
                GlobalGalviren.HandleException(ex, false);
            }
        }
        #endregion
    }
}
