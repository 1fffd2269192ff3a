/*
 * Shows and edits the program's configuration: the constructor loads a ConfigDriver from the
 * embedded config string and puts resource texts on every control. The Load event then shows a
 * panel, restores the saved window size and copies the config into the controls. Saving runs the
 * validation, copies every control back into Config, rebuilds the device list from the device tabs
 * and calls Config.Save. The cloud part connects a hub with CreateHub, checks an existing
 * registration in ValidateRegistration, and asks for a new destination group in RegisterInCloud.
 * Background tasks report progress through Invoke or BeginInvoke, and a shared flag guarded by a
 * lock tells them when to stop.
 */
namespace Galviren.Forms2 {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using Galviren.Classes;
    using Galviren.Classes.Config;
    using Galviren.Classes.Device.ServerService;
    using Galviren.Core;
    using Galviren.Properties;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;

    /// <summary>
    /// Konfiguraeny formular programu.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class frmConfig2 : GalvirenForm {
        /// <summary>
        /// Rozne typy panela.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(false)]
        public enum PanelType {
            /// <summary>
            /// Prazdny panel
            /// </summary>
            None,

            /// <summary>
            /// Panel pre nastavenie zariadenia.
            /// </summary>
            Device,

            /// <summary>
            /// Panel pre nastavenie POS Manazera.
            /// </summary>
            Server
        }
        #region Premenne

        /// <summary>
        /// Konfiguracny objekt.
        /// </summary>
        ConfigDriver config;

        /// <summary>
        /// Zobrazeny panel.
        /// </summary>
        PanelType showedPanel=PanelType.None;
        #endregion

        #region Vlastnosti

        /// <summary>
        /// Konfiguracny objekt.
        /// </summary>
        public ConfigDriver Config {
            // Returns the same object as the config field. LoadSettings reads the field directly
            // in one place and this property everywhere else, so both must keep pointing at one
            // object.
            get {
                return config;
            }
            set {
                config = value;
            }
        }

        /// <summary>
        /// Prvy panel pre zobrazenie pri LoadForm udalosti.
        /// </summary>
        public PanelType FirstPanelDisplay {
            // Defaults to Server. LoadForm passes it to ShowPanel, which also turns None into
            // Server, so the form never opens with no panel in front.
            get;
            set;
        } = PanelType.Server;

        /// <summary>
        /// Ak sa ma po nacitani formulara hned spustit registracia v cloude.
        /// </summary>
        public bool RegisterInCloudImmediatelly {
            // Read only at the end of LoadForm, after LoadSettings has filled txtCloudUrl and
            // txtClientKey, which the registration click handler reads.
            get;
            set;
        }

        #endregion

        #region Kostruktory
        /// <summary>
        /// Konstruktor.
        /// </summary>
        public frmConfig2(string embeddedConfigStr) {
            // The config is loaded before any control exists. Controls receive its values only
            // later, in LoadSettings during the Load event.
            Config = ConfigDriver.Load(false, embeddedConfigStr);

            // Creates every control, so it must run before any of the control assignments below.
            InitializeComponent();
            // Draws the main panel's border using the form's own background color.
            pnlMainPanel.InitializeBorder(BackColor);

            // The Slovak literals set in InitializeComponent are overwritten here with resource
            // strings. Each image button gets its tooltip twice: once through the shared tt
            // component and once through its own ToolTip property.
            imageButton3.ButtonText = Resources.Close;
            tt.SetToolTip(imageButton3, Resources.CloseSettingsDesc);
            imageButton3.ToolTip = Resources.CloseSettingsDesc;

            imageButton2.ButtonText = Resources.Save;
            tt.SetToolTip(imageButton2, Resources.SaveSettingsDesc);
            imageButton2.ToolTip = Resources.SaveSettingsDesc;

            ibtnShowPOSManager.ButtonText = Resources.Settings_Global;
            tt.SetToolTip(ibtnShowPOSManager, Resources.Settings_GlobalDesc);
            ibtnShowPOSManager.ToolTip = Resources.Settings_GlobalDesc;

            ibtnShowDevice.ButtonText = Resources.Devices;
            tt.SetToolTip(ibtnShowDevice, Resources.DeviceSettings);
            ibtnShowDevice.ToolTip = Resources.DeviceSettings;

            // The context menu items are relabelled too. The menu is attached to the form, the
            // device panel, the device tabs and two of the top buttons.
            mnuAddDevice.Text = Resources.AddDevice;
            mnuDeleteDevice.Text = Resources.RemoveDevice;
            
            // label8 and label15 form the server status line shown at the top of the server panel.
            label8.Text = Resources.Stopped;
            tt.SetToolTip(label8, Resources.ServerStoppedBecauseOfConfig);

            rbtnFileServer.Text = Resources.FileServer;
            tt.SetToolTip(rbtnFileServer, Resources.FileServerDesc);

            rbtnPomServer.Text = Resources.PomServer;
            tt.SetToolTip(rbtnPomServer, Resources.PomServerDesc);

            rbtnTCPIP.Text = Resources.TCP_IP_Server;
            tt.SetToolTip(rbtnTCPIP, Resources.TCP_IP_ServerDesc);

            btnUserPassword.Text = Resources.Change;
            tt.SetToolTip(btnUserPassword, Resources.ConfigForm_UserPasswordDesc);

            btnChangePass.Text = Resources.Change;
            tt.SetToolTip(btnChangePass, Resources.ConfigForm_AdminPasswordDesc);

            label13.Text = Resources.ConfigForm_ChangeAdminPassword;
            tt.SetToolTip(label13, Resources.ConfigForm_AdminPasswordDesc);

            label10.Text = Resources.ConfigForm_ChangeUserPassword;
            tt.SetToolTip(label10, Resources.ConfigForm_UserPasswordDesc);

            chkAllowChangeAppFolderPath.Text = Resources.ConfigForm_AllowChangeAppFolderPath;
            tt.SetToolTip(chkAllowChangeAppFolderPath, Resources.ConfigForm_AllowChangeAppFolderPathDesc);

            tt.SetToolTip(txtConfigFileFullName, Resources.ConfigForm_ConfigFileFullNameDesc);

            chkAllowUserTestSale.Text = Resources.ConfigForm_AllowUserTestSale;
            tt.SetToolTip(chkAllowUserTestSale, Resources.ConfigForm_AllowUserTestSaleDesc);

            chkAutomaticPortControl.Text = Resources.ConfigForm_AutomaticPortControl;
            tt.SetToolTip(chkAutomaticPortControl, Resources.ConfigForm_AutomaticPortControlDesc);

            chkAllowUserFunctions.Text = Resources.ConfigForm_AllowUserFunctions;
            tt.SetToolTip(chkAllowUserFunctions, Resources.ConfigForm_AllowUserFunctionsDesc);

            button1.Text = Resources.OpenFileDialogShortcut;
            tt.SetToolTip(button1, Resources.ConfigForm_OpenWorkingFolder);

            lblConfigFileFullName.Text = Resources.ApplicationSettings;
            tt.SetToolTip(lblConfigFileFullName, Resources.ConfigForm_ConfigFileFullNameDesc);

            chkAllowReports.Text = Resources.ConfigForm_AllowReports;
            tt.SetToolTip(chkAllowReports, Resources.ConfigForm_AllowReportsDesc);

            chkAllowNegativeItem.Text = Resources.ConfigForm_AllowNegativeItem;
            tt.SetToolTip(chkAllowNegativeItem, Resources.ConfigForm_AllowNegativeItemDesc);

            label15.Text = Resources.ServerState;
            tt.SetToolTip(label15, Resources.ServerStoppedBecauseOfConfig);

            // This default is replaced in LoadSettings by Config.POSServerIP. The box itself stays
            // hidden because InitializeComponent sets Visible to false.
            txtPOSServerIP.Text = "localhost";
            tt.SetToolTip(txtPOSServerIP, Resources.ConfigForm_POSServerIPDesc);
            label5.Text = Resources.ConfigForm_POSServerIP;
            tt.SetToolTip(label5, Resources.ConfigForm_POSServerIPDesc);
            tt.SetToolTip(nudPOSPort, Resources.ConfigForm_POSServerPortDesc);
            label9.Text = Resources.ConfigForm_POSServerPort;
            tt.SetToolTip(label9, Resources.ConfigForm_POSServerPortDesc);

            rbtnFileWatcher.Text = Resources.FileServerWatcher;
            tt.SetToolTip(rbtnFileWatcher, Resources.FileServerWatcherDesc);

            tt.SetToolTip(ntxtRepeatTimeout, Resources.ConfigForm_RepeatTimeoutDesc);

            rbtnIntervalWatcher.Text = Resources.ConfigForm_IntervalWatcher;
            tt.SetToolTip(rbtnIntervalWatcher, Resources.ConfigForm_IntervalWatcherDesc);

            label7.Text = Resources.ConfigForm_RepeatTimeout;
            tt.SetToolTip(label7, Resources.ConfigForm_RepeatTimeoutDesc);
            tt.SetToolTip(ntxtRepeatNo, Resources.ConfigForm_RepeatTimeoutDesc);
            label6.Text = Resources.ConfigForm_RepeatCount;
            tt.SetToolTip(label6, Resources.ConfigForm_RepeatTimeoutDesc);

            btnUserPasswordEmbedded.Text = Resources.Change;
            tt.SetToolTip(btnUserPasswordEmbedded, Resources.ConfigForm_UserPasswordDesc);

            label14.Text = Resources.ConfigForm_ChangeUserPassword;
            tt.SetToolTip(label14, Resources.ConfigForm_UserPasswordDesc);

            chkAllowAppDataPathChangeEmbedded.Text = Resources.ConfigForm_AllowAppDataPathChangeEmbedded;
            tt.SetToolTip(chkAllowAppDataPathChangeEmbedded, Resources.ConfigForm_AllowAppDataPathChangeEmbeddedDesc);

            tt.SetToolTip(txtAppData2, Resources.ConfigForm_ConfigFileFullNameDesc);

            chkAutomaticPortControlEmbedded.Text = Resources.ConfigForm_AutomaticPortControlEmbedded;
            tt.SetToolTip(chkAutomaticPortControlEmbedded, Resources.ConfigForm_AutomaticPortControlEmbeddedDesc);

            button4.Text = Resources.OpenFileDialogShortcut;
            tt.SetToolTip(button4, Resources.ConfigForm_OpenWorkingFolder);

            lblAppData2.Text = Resources.ConfigForm_AppDataFolder;
            tt.SetToolTip(lblAppData2, Resources.ConfigForm_ConfigFileFullNameDesc);

            chkAllowsFunctionsEmbedded.Text = Resources.ConfigForm_AllowUserFunctions;
            tt.SetToolTip(chkAllowsFunctionsEmbedded, Resources.ConfigForm_AllowUserFunctions);

            chkEmbeddedAllowReports.Text = Resources.ConfigForm_AllowReports;
            tt.SetToolTip(chkEmbeddedAllowReports, Resources.ConfigForm_AllowReportsDesc);

            chkKeepSerialPortOpen.Text = Resources.ConfigForm_KeepSerialPortOpen;
            tt.SetToolTip(chkKeepSerialPortOpen, Resources.ConfigForm_KeepSerialPortOpen);

            button2.Text = Resources.OpenFileDialogShortcut;
            tt.SetToolTip(button2, Resources.ConfigForm_OpenDataAndLogsDir);

            button3.Text = Resources.OpenFileDialogShortcut;
            tt.SetToolTip(button3, Resources.ConfigForm_OpenDataAndLogsDir);

            chkOpenDrawerBeforeSaleEmbedded.Text = Resources.ConfigForm_OpenDrawerBeforeSaleEmbedded;
            tt.SetToolTip(chkOpenDrawerBeforeSaleEmbedded, Resources.ConfigForm_OpenDrawerBeforeSaleEmbeddedDesc);

            chkOpenDrawerBeforeSale.Text = Resources.ConfigForm_OpenDrawerBeforeSaleEmbedded;
            tt.SetToolTip(chkOpenDrawerBeforeSale, Resources.ConfigForm_OpenDrawerBeforeSaleEmbeddedDesc);

            chkServerLogBills.Text = Resources.ConfigForm_ServerLogBills;
            tt.SetToolTip(chkServerLogBills, Resources.ConfigForm_ServerLogBillsDesc);

            chkServerLogAll.Text = Resources.ConfigForm_ServerLogAll;
            tt.SetToolTip(chkServerLogAll, Resources.ConfigForm_ServerLogAllDesc);

            chkEmbeddedLogAll.Text = Resources.ConfigForm_ServerLogAll;
            tt.SetToolTip(chkEmbeddedLogAll, Resources.ConfigForm_ServerLogAllDesc);

            chkEmbeddedLogBills.Text = Resources.ConfigForm_ServerLogBills;
            tt.SetToolTip(chkEmbeddedLogBills, Resources.ConfigForm_ServerLogBillsDesc);

            rbtnCloudServer.Text = Resources.ConfigForm_CloudServer;
            tt.SetToolTip(rbtnCloudServer, Resources.ConfigForm_CloudServerDesc);

            tt.SetToolTip(txtCloudDestinationGroup, Resources.ConfigForm_CloudDestinationGroupDesc);

            label2.Text = Resources.ConfigForm_CloudDestinationGroup;
            tt.SetToolTip(label2, Resources.ConfigForm_CloudDestinationGroupDesc);

            btnCloudRegistration.Text = Resources.ConfigForm_CloudRegistration;
            tt.SetToolTip(btnCloudRegistration, Resources.ConfigForm_CloudRegistration);

            tt.SetToolTip(txtCloudUrl, Resources.ConfigForm_CloudDestinationGroupDesc);

            lblCloudUrl.Text = Resources.ConfigForm_CloudURL;
            tt.SetToolTip(lblCloudUrl, Resources.ConfigForm_CloudDestinationGroupDesc);

            tt.SetToolTip(nudCloudReconectInterval, Resources.ConfigForm_CloudReconectIntervalDesc);
            lblCloudReconectInterval.Text = Resources.ConfigForm_CloudReconectInterval;
            tt.SetToolTip(lblCloudReconectInterval, Resources.ConfigForm_CloudReconectIntervalDesc);

            tt.SetToolTip(txtClientKey, Resources.ConfigForm_ClientKeyDesc);
            lblClientKey.Text = Resources.ConfigForm_ClientKey;
            tt.SetToolTip(lblClientKey, Resources.ConfigForm_ClientKeyDesc);
            btnCloudTestConnection.Text = Resources.ConfigForm_CloudTestConnection;
            tt.SetToolTip(btnCloudTestConnection, Resources.ConfigForm_CloudTestConnectionDesc);

            chkKeepSerialPortOpen2.Text = Resources.ConfigForm_KeepSerialPortOpen;
            tt.SetToolTip(chkKeepSerialPortOpen2, Resources.ConfigForm_KeepSerialPortOpenDesc);

            // ShowPanel overwrites this title whenever a panel is shown, so this text is seen only
            // until the Load event runs.
            lblConfigTitle.Text = Resources.Settings;
            label11.Text = Resources.Settings;
            btnOk.Text = Resources.Save;
            btnCancel.Text = Resources.Close;

            ibtnQuestion.ToolTip = Resources.Help;

            grpAdvancedSettings.Text = Resources.FurtherSettings;
            chkServerLog.Text = Resources.ConfigForm_ServerLog;
            chkNotifyIcon.Text = Resources.ConfigForm_NotifyIcon;
            chkBillType.Text = Resources.ConfigForm_SpecBillTypeDesc;
            chkPrintCopyLastBillAuto.Text = Resources.ConfigForm_PrintCopyLastBillAuto;
            chkBalloonActive.Text = Resources.ConfigForm_BalloonActive;

            // The cloud group shows no caption. Its status label and buttons carry the meaning
            // instead.
            grpCloudServer.Text = "";

            grpTCPIPServer.Text = Resources.TCP_IP_Server;
            grpFileServer.Text = Resources.FileServer;

            label4.Text = Resources.ConfigForm_FailedDir;
            label3.Text = Resources.ConfigForm_SuccessDir;
            label1.Text = Resources.ConfigForm_WorkingDir;
            lblInterval.Text = Resources.ConfigForm_WorkingDirCheckInterval;
            groupBox3.Text = Resources.Device;
            groupBox1.Text = Resources.FurtherSettings;
            chkPrintCopyLastBillAutoEmbedded.Text = Resources.ConfigForm_PrintCopyLastBillAuto;
            chkEmbeddedNotifiIcon.Text = Resources.ConfigForm_NotifyIcon;
            chkLogTemp.Text = Resources.ConfigForm_ServerLog;

            ibtnContextMenuShow.ToolTip=Resources.MainForm_ShowAdvancedTools;

            this.Text = Resources.Settings;

            lblPomURL.Text = Resources.ConfigForm_PomURL;
            tt.SetToolTip(lblPomURL, Resources.ConfigForm_PomURLDesc);
            tt.SetToolTip(txtPomURL, Resources.ConfigForm_PomURLDesc);

            lblPomKod.Text = Resources.ConfigForm_PomKod;
            tt.SetToolTip(lblPomKod, Resources.ConfigForm_PomKodDesc);
            tt.SetToolTip(txtPomAccessToken, Resources.ConfigForm_PomKodDesc);

            // The whole advanced group is shown only for Country.IsSK or in debug mode.
            // SaveSettings still reads its checkboxes and path box when the group is hidden, so
            // their loaded values are written back unchanged.
            grpAdvancedSettings.Visible = Country.IsSK || GlobalGalviren.IsDebugMode;
        }
        #endregion

        #region Metody
        /// <summary>
        /// Handler Load udalosti.
        /// </summary>
        void LoadForm() {
            // The file server option is forced visible at load, whatever visibility the
            // InitializeComponent layout gave it.
            rbtnFileServer.Visible = true;
            // The destination group is normally filled only by cloud registration. Only debug mode
            // lets the user type it.
            txtCloudDestinationGroup.ReadOnly = ! GlobalGalviren.IsDebugMode;

            // The cloud URL, reconnect interval and client key controls appear only in debug mode.
            // SaveSettings writes them back only in debug mode too.
            txtCloudUrl.Visible = GlobalGalviren.IsDebugMode;
            lblCloudUrl.Visible = GlobalGalviren.IsDebugMode;

            nudCloudReconectInterval.Visible = GlobalGalviren.IsDebugMode;
            lblCloudReconectInterval.Visible = GlobalGalviren.IsDebugMode;

            lblClientKey.Visible = GlobalGalviren.IsDebugMode;
            txtClientKey.Visible = GlobalGalviren.IsDebugMode;

            // The panel is chosen before the window styles are applied and before any settings are
            // loaded.
            ShowPanel(FirstPanelDisplay);

            // LoadStyles may restore a saved size, so the screen clamp below runs on that restored
            // size.
            LoadStyles();

            // Shrinks a form taller than the primary screen down to the working area, but never
            // below MinimumSize. Example: bounds 500, working area 460, height 600 and minimum 547
            // gives 547, because 547 is more than 460.
            if (Screen.PrimaryScreen.Bounds.Height < Height) {
                if (MinimumSize.Height > Screen.PrimaryScreen.WorkingArea.Height) {
                    Height = MinimumSize.Height;
                } else {
                    Height = Screen.PrimaryScreen.WorkingArea.Height;
                }
            }
            // Same clamp for the width. A saved width wider than the screen becomes the working
            // area width, or MinimumSize.Width if that is larger.
            if (Screen.PrimaryScreen.Bounds.Width < Width) {
                if (MinimumSize.Width > Screen.PrimaryScreen.WorkingArea.Width) {
                    Width = MinimumSize.Width;
                } else {
                    Width = Screen.PrimaryScreen.WorkingArea.Width;
                }
            }

            // Settings are loaded after the layout work, so the device tabs and the status label
            // are filled in the final window size.
            LoadSettings();

            // Starts registration exactly as a click would. The handler ignores its sender, so
            // passing null works.
            if (RegisterInCloudImmediatelly) {
                btnCloudRegistration_Click(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Handler zatvorenia formulara.
        /// </summary>
        void CloseForm() {
            // Every exit goes through Close, so frmConfig2_FormClosing and frmConfig2_FormClosed
            // always run, including the confirmation and the saving of the window styles.
            Close();
        }

        /// <summary>
        /// Handler zrusenia.
        /// </summary>
        void Cancel() {
            // DialogResult is set before closing, so the closing handler sees Cancel and asks the
            // user to confirm.
            DialogResult = DialogResult.Cancel;
            CloseForm();
        }

        /// <summary>
        /// Kontrola nastavenia.
        /// </summary>
        /// <returns></returns>
        bool CheckSettings() {
            // Embedded mode skips every check, so all folder and POS Mobile fields are saved as
            // they are.
            if (GlobalGalviren.Embedded) {
                return true;
            }
            // The three folders must be non-empty after Trim and pairwise different. The
            // comparison is an exact, case-sensitive string match, so "C:\A" and "c:\a" count as
            // different folders.
            if (rbtnFileServer.Checked) {
                string failedFolder = txtFailedFolder.Text.Trim();
                string successfulFolder = txtSuccessfulFolder.Text.Trim();
                string workingFolder = txtWorkingFolder.Text.Trim();

                if (failedFolder == "") {
                    GlobalGalviren.GalvirenMsg.ShowInfoBox(this, Resources.ConfigForm_FailedDirEmpty);
                    return false;
                }

                if (successfulFolder == "") {
                    GlobalGalviren.GalvirenMsg.ShowInfoBox(this, Resources.ConfigForm_SuccessDirEmpty);
                    return false;
                }

                if (workingFolder == "") {
                    GlobalGalviren.GalvirenMsg.ShowInfoBox(this, Resources.ConfigForm_WorkingDirEmpty);
                    return false;
                }

                if (failedFolder == successfulFolder || failedFolder == workingFolder || successfulFolder == workingFolder) {
                    GlobalGalviren.GalvirenMsg.ShowInfoBox(this, Resources.ConfigForm_SameDir);
                    return false;
                }

                // Each entry pairs a description, used as dir.Key in the error message, with the
                // trimmed path. The loop checks them in this order: working, successful, failed.
                StringParameterList dirlist = new StringParameterList();
                dirlist.Add(Resources.ConfigForm_WorkingDirDesc, workingFolder);
                dirlist.Add(Resources.ConfigForm_SuccessDirDesc, successfulFolder);
                dirlist.Add(Resources.ConfigForm_FailedDirDesc, failedFolder);
                // A missing folder is created only when the data folder type is
                // CommonApplicationData (or ApplicationData, its fallback) and the folder sits directly inside it. A missing folder
                // elsewhere is neither created nor rejected here.
                foreach (StringParameter dir in dirlist) {
                    try {
                        // A path that DirectoryInfo cannot parse throws here. The catch below
                        // reports it with the folder's description.
                        var directoryInfo = new DirectoryInfo(dir.Value);
                        if (!directoryInfo.Exists) {
                            string parentFolder = directoryInfo.Parent.FullName;
                            string dataFolder = GlobalGalviren.AppDataPath.FullName;

                            // A trailing backslash is added to both sides so the parent and data
                            // folder compare equal either way. Example: "C:\Data\App" becomes
                            // "C:\Data\App\", which matches a data folder of "C:\Data\App\".
                            if (!string.IsNullOrEmpty(parentFolder) && parentFolder[parentFolder.Length - 1] != '\\') {
                                parentFolder += "\\";
                            }
                            if (!string.IsNullOrEmpty(dataFolder) && dataFolder[dataFolder.Length - 1] != '\\') {
                                dataFolder += "\\";
                            }

                            if ((GlobalGalviren.AppDataPathType == Environment.SpecialFolder.CommonApplicationData || GlobalGalviren.AppDataPathType == Environment.SpecialFolder.ApplicationData) && parentFolder == dataFolder) {
                                Directory.CreateDirectory(directoryInfo.FullName);
                            }
                        }
                    } catch (Exception ex) {
                        // The first failing folder stops the loop. The message is built from its
                        // description, path and the exception text, logged without a dialog
                        // (false), then shown as an info box.
                        string msg = string.Format(Resources.ConfigForm_DirNotExist, dir.Key, dir.Value, ex.Message);
                        GlobalGalviren.HandleException(ex, false, msg);
                        GlobalGalviren.GalvirenMsg.ShowInfoBox(this, msg);
                        return false;
                    }
                }
            }

            // POS Mobile needs both a URL and an access token after trimming. An empty URL is
            // reported first.
            if (rbtnPomServer.Checked) {
                string url = txtPomURL.Text.Trim();
                string kod = txtPomAccessToken.Text.Trim();

                if (url == "") {
                    GlobalGalviren.GalvirenMsg.ShowInfoBox(this, Resources.ConfigForm_PomURLEmpty);
                    return false;
                }

                if (kod == "") {
                    GlobalGalviren.GalvirenMsg.ShowInfoBox(this, Resources.ConfigForm_PomAccessTokenEmpy);
                    return false;
                }
            }
            // Reached when the selected server type passed its checks, or when TCP/IP or Cloud is
            // selected, which have no checks here.
            return true;
        }

        /// <summary>
        /// Zmena administratorskeho hesla.
        /// </summary>
        void ChangePass() {
            // The new password comes back through the dialog's Tag, and only on OK. Config changes
            // in memory only; it is saved to disk when SaveSettings calls Config.Save.
            var frmPassword = new Galviren.Forms.Security.frmChangePassword(true);
            frmPassword.ShowDialog();
            if (frmPassword.DialogResult == DialogResult.OK) {
                Config.AdminPassword = frmPassword.Tag.ToString();
            }
        }

        /// <summary>
        /// Zmena hesla pre pouzivatela.
        /// </summary>
        void ChangeUserPass() {
            // Same dialog and constructor argument as the admin change, but the result goes to
            // UserPassword. Both user password buttons lead here.
            var frmPassword = new Galviren.Forms.Security.frmChangePassword(true);
            frmPassword.ShowDialog();
            if (frmPassword.DialogResult == DialogResult.OK) {
                Config.UserPassword = frmPassword.Tag.ToString();
            }
        }

        /// <summary>
        /// Ulozenie nastaveni.
        /// </summary>
        /// <param name="closeForm">Ak sa ma zatvorit formular.</param>
        void SaveSettings(bool closeForm) {
            try {
                // Validation runs before anything is written, so a failed check leaves Config
                // exactly as it was.
                if (!CheckSettings()) {
                    return;
                }

                // Any successful save clears the first-run flag.
                Config.IsFirstRun = false;

                // The folders are stored with the untrimmed text, although CheckSettings trimmed
                // its own copies for the checks.
                Config.WorkingFolderPath = txtWorkingFolder.Text;
                Config.FailedFolderPath = txtFailedFolder.Text;
                Config.SuccessfulFolderPath = txtSuccessfulFolder.Text;

                // Convert.ToInt32 of a decimal rounds to the nearest integer. The boxes use zero
                // decimal places, so their values are whole numbers already.
                Config.Interval = Convert.ToInt32(ntxtInterval.NumericValue);
                Config.RepeatNo = Convert.ToInt32(ntxtRepeatNo.NumericValue);
                Config.RepeatTimeout = Convert.ToInt32(ntxtRepeatTimeout.NumericValue);

                Config.BalloonEnabled = chkBalloonActive.Checked;
                Config.TryIcon = chkNotifyIcon.Checked;

                // Top-level and Embedded copies of each option are both written on every save,
                // whichever panel the current mode shows.
                Config.Embedded.TryIcon = chkEmbeddedNotifiIcon.Checked;
                Config.Embedded.BalloonEnabled = chkEmbeddedBallon.Checked;

                Config.OpenDrawerBeforeSale = chkOpenDrawerBeforeSale.Checked;
                Config.Embedded.OpenDrawerBeforeSale = chkOpenDrawerBeforeSaleEmbedded.Checked;

                Config.Embedded.AutomaticPortControl = chkAutomaticPortControlEmbedded.Checked;
                Config.AutomaticPortControl = chkAutomaticPortControl.Checked;

                Config.AllowUserTestSale = chkAllowUserTestSale.Checked;

                Config.PrintCopyLastBillAuto = chkPrintCopyLastBillAuto.Checked;
                Config.Embedded.PrintCopyLastBillAuto = chkPrintCopyLastBillAutoEmbedded.Checked;

                Config.Embedded.AllowReports = chkEmbeddedAllowReports.Checked;

                Config.AllowUserFunctions = chkAllowUserFunctions.Checked;
                Config.Embedded.AllowUserFunctions = chkAllowsFunctionsEmbedded.Checked;

                // Each server flag mirrors one radio button in pnlPOS. Those buttons share a
                // container, so at most one is checked, and if none is checked every flag is
                // false.
                Config.POSServer = rbtnTCPIP.Checked;

                Config.POSServerIP = txtPOSServerIP.Text;
                // The cast cannot overflow because nudPOSPort's Maximum is 65535.
                Config.POSServerPort = (int)nudPOSPort.Value;

                Config.AllowChangeAppDataFolder = chkAllowChangeAppFolderPath.Checked;
                Config.Embedded.AllowChangeAppDataFolder = chkAllowAppDataPathChangeEmbedded.Checked;

                // chkKeepSerialPortOpen belongs to the embedded panel and chkKeepSerialPortOpen2
                // to the server panel. LoadSettings uses the same pairing.
                Config.Embedded.KeepSerialPortOpen = chkKeepSerialPortOpen.Checked;
                Config.KeepSerialPortOpen = chkKeepSerialPortOpen2.Checked;

                Config.Embedded.LogTemp = chkLogTemp.Checked;
                Config.Log = chkServerLog.Checked;
                Config.Embedded.LogBills = chkEmbeddedLogBills.Checked;
                Config.Embedded.LogAllCommands = chkEmbeddedLogAll.Checked;
                Config.LogBills = chkServerLogBills.Checked;
                Config.LogAllCommands = chkServerLogAll.Checked;

                Config.AppDataFolderPath = txtConfigFileFullName.Text;
                Config.Embedded.AppDataFolderPath = txtAppData2.Text;

                // Debug-only fields are saved only in debug mode, matching the visibility set in
                // LoadForm. Otherwise the stored values survive untouched.
                if (GlobalGalviren.IsDebugMode) {
                    Config.MirovikServerUrl = txtCloudUrl.Text;
                    Config.MirovikClientReconnectIntervalMs = (int) nudCloudReconectInterval.Value;                    
                    // The client key is never written in embedded mode, even in debug mode.
                    if (!GlobalGalviren.Embedded) {
                        Config.ServerClientKey = txtClientKey.Text;
                    }
                }

                // Always written, so an empty box clears a stored registration.
                Config.MirovikDestinationGroup = txtCloudDestinationGroup.Text;

                Config.FileServer = rbtnFileServer.Checked;               
                Config.MirovikServer = rbtnCloudServer.Checked;

                Config.PomServer = rbtnPomServer.Checked;
                // The POS Mobile values are trimmed before storing, unlike the folder paths.
                Config.PomAccessToken = txtPomAccessToken.Text.Trim();
                Config.PomServerUrl = txtPomURL.Text.Trim();

                // The hidden chkBillType maps to GermanBilZenrolia when checked and to Default
                // otherwise.
                Config.BillType = chkBillType.Checked ? GalvirenBillType.GermanBilZenrolia : GalvirenBillType.Default;
                Config.AllowReports = chkAllowReports.Checked;
                Config.FileWatcher = rbtnFileWatcher.Checked;

                // The device list is rebuilt from scratch, in tab order, with each
                // ctrlConfigDevice found directly on a tab page. A tab removed with RemoveDevice
                // therefore drops that device on the next save.
                Config.ConfigDevices = new List<ConfigDevice>();
                foreach (TabPage tab in tabDevices.TabPages) {
                    foreach (Control ctrl in tab.Controls) {
                        var ctrlDevice = ctrl as Forms.ctrlConfigDevice;
                        if (ctrlDevice != null) {
                            Config.ConfigDevices.Add(ctrlDevice.GetConfig());
                        }
                    }
                }

                // Any exception from the copying or from Save goes to the catch below, which shows
                // it (true) and leaves the form open.
                Config.Save();

                // With closeForm false, as after cloud registration, the settings are saved and
                // the form stays open.
                if (closeForm) {
                    DialogResult = DialogResult.OK;
                    CloseForm();
                }
            } catch (Exception ex) {
                GlobalGalviren.HandleException(ex, true);
            }
        }

        /// <summary>
        /// Nacitanie nastaveni.
        /// </summary>
        void LoadSettings() {
            LoadIcon();

            // The version label is prefixed with "v." and GlobalGalviren.GalvirenVersion.
            lblVersion.Text = "v." + GlobalGalviren.GalvirenVersion;

            // With manual change off, the box shows the effective GlobalGalviren.AppDataPath, not
            // the stored path. SaveSettings writes whatever text is shown back to
            // AppDataFolderPath.
            if (Config.AllowChangeAppDataFolder) {
                txtConfigFileFullName.Text = Config.AppDataFolderPath;
            } else {
                txtConfigFileFullName.Text = GlobalGalviren.AppDataPath.FullName;
            }
            
            if (Config.Embedded.AllowChangeAppDataFolder) {
                txtAppData2.Text = Config.Embedded.AppDataFolderPath;
            } else {
                txtAppData2.Text = GlobalGalviren.AppDataPath.FullName;
            }


            // The following lines copy each stored value into its control, the reverse of
            // SaveSettings.
            chkAllowUserTestSale.Checked = Config.AllowUserTestSale;

            txtWorkingFolder.Text = Config.WorkingFolderPath;
            txtFailedFolder.Text = Config.FailedFolderPath;
            txtSuccessfulFolder.Text = Config.SuccessfulFolderPath;

            ntxtInterval.NumericValue = Config.Interval;
            ntxtRepeatNo.NumericValue = Config.RepeatNo;
            ntxtRepeatTimeout.NumericValue = Config.RepeatTimeout;

            chkPrintCopyLastBillAuto.Checked = Config.PrintCopyLastBillAuto;
            chkPrintCopyLastBillAutoEmbedded.Checked = Config.Embedded.PrintCopyLastBillAuto;

            chkBalloonActive.Checked = Config.BalloonEnabled;
            chkNotifyIcon.Checked = Config.TryIcon;

            chkEmbeddedNotifiIcon.Checked = Config.Embedded.TryIcon;
            chkEmbeddedBallon.Checked = Config.Embedded.BalloonEnabled;

            chkOpenDrawerBeforeSale.Checked = Config.OpenDrawerBeforeSale;
            chkOpenDrawerBeforeSaleEmbedded.Checked = Config.Embedded.OpenDrawerBeforeSale;

            chkEmbeddedAllowReports.Checked = Config.Embedded.AllowReports;
            chkAllowReports.Checked = Config.AllowReports;

            chkAllowUserFunctions.Checked = Config.AllowUserFunctions;
            chkAllowsFunctionsEmbedded.Checked = Config.Embedded.AllowUserFunctions;

            chkAllowReports.Checked = Config.AllowReports;
            chkBillType.Checked = Config.BillType == GalvirenBillType.GermanBilZenrolia;

            chkAutomaticPortControlEmbedded.Checked = Config.Embedded.AutomaticPortControl;
            chkAutomaticPortControl.Checked = Config.AutomaticPortControl;

            chkKeepSerialPortOpen.Checked = Config.Embedded.KeepSerialPortOpen;
            chkKeepSerialPortOpen2.Checked = Config.KeepSerialPortOpen;

            chkLogTemp.Checked = Config.Embedded.LogTemp;
            chkServerLog.Checked = Config.Log;

            // Only the interval radio is set. Setting it to false does not check rbtnFileWatcher,
            // so file watching stays selected through the default that InitializeComponent gives
            // rbtnFileWatcher.
            rbtnIntervalWatcher.Checked = ! Config.FileWatcher;

            chkEmbeddedLogBills.Checked = Config.Embedded.LogBills;
            chkEmbeddedLogAll.Checked = Config.Embedded.LogAllCommands;
            chkServerLogBills.Checked = Config.LogBills;
            chkServerLogAll.Checked = Config.LogAllCommands;

            // Setting Checked raises CheckedChanged only when the value changes, so the handlers
            // are called directly to match the enabled state of the log sub-options even when a
            // value did not change.
            chkServerLog_CheckedChanged(this, EventArgs.Empty);
            chkLogTemp_CheckedChanged(this, EventArgs.Empty);

            // Each path checkbox is followed by its handler for the same reason, so the path
            // boxes' ReadOnly state always matches the loaded flag.
            chkAllowChangeAppFolderPath.Checked = Config.AllowChangeAppDataFolder;
            chkAllowChangeAppFolderPath_CheckedChanged(this, EventArgs.Empty);
            chkAllowAppDataPathChangeEmbedded.Checked = Config.Embedded.AllowChangeAppDataFolder;
            chkAllowAppDataPathChangeEmbedded_CheckedChanged(this, EventArgs.Empty);

            // If several flags are true in the config, each later assignment unchecks the earlier
            // radio, so the last true flag in this order wins, with POS Mobile last.
            rbtnTCPIP.Checked = Config.POSServer;
            rbtnFileServer.Checked = Config.FileServer;
            rbtnCloudServer.Checked = Config.MirovikServer;
            rbtnPomServer.Checked = Config.PomServer;
            txtPOSServerIP.Text = Config.POSServerIP;
            // The control accepts only values from 0 to 65535. A stored port outside that range
            // makes the Value setter throw.
            nudPOSPort.Value = (decimal)Config.POSServerPort;

            txtCloudUrl.Text = Config.MirovikServerUrl;
            // The reconnect box accepts values up to 1115535, matching its Maximum.
            nudCloudReconectInterval.Value = (decimal)Config.MirovikClientReconnectIntervalMs;
            txtClientKey.Text = Config.ServerClientKey;
            txtCloudDestinationGroup.Text = Config.MirovikDestinationGroup;
            txtPomAccessToken.Text= Config.PomAccessToken;
            txtPomURL.Text = Config.PomServerUrl;


            // Called explicitly because rbtnPomServer has no CheckedChanged handler in
            // InitializeComponent. Without this call, choosing POS Mobile from the config would
            // not update the group visibility or prefill its token.
            ServerTypeChanged(this, EventArgs.Empty);

            // Builds one tab per stored device, in stored order, so SaveSettings writes them back
            // in the same order.
            foreach (ConfigDevice device in Config.ConfigDevices) {
                AddDevice(device);
            }

            // With no destination group, a red prompt is shown and the registration button stays
            // enabled. Otherwise the button is disabled and ValidateRegistration checks the group
            // in the background.
            if(String.IsNullOrEmpty(config.MirovikDestinationGroup)) {
                lblCloudDestinationGroupState.Text = Resources.ConfigForm_RegisterPlease;
                lblCloudDestinationGroupState.ForeColor = Color.Red;
            } else {
                btnCloudRegistration.Enabled = false;
                ValidateRegistration();
            }
        }

        /// <summary>
        /// Nastavenie pracovneho POS Manazer adresara.
        /// </summary>
        void SetWorkingFolder() {
            // The dialog is seeded with the current text. A cancelled dialog keeps that seeded
            // SelectedPath, so the box is rewritten with its trimmed value, and stays unchanged
            // only when it was empty.
            dlgBrowser.Description = Resources.ConfigForm_WorkingDirDesc;
            dlgBrowser.SelectedPath = txtWorkingFolder.Text.Trim();
            dlgBrowser.ShowDialog();

            if (dlgBrowser.SelectedPath != "") {
                txtWorkingFolder.Text = dlgBrowser.SelectedPath;
            }
        }

        /// <summary>
        /// Nastavenie adresara uspesnych uctov.
        /// </summary>
        void SetSuccessfulFolder() {
            // Same pattern as SetWorkingFolder, for the successful-bills folder. The one
            // dlgBrowser is shared by all three pickers.
            dlgBrowser.Description = Resources.ConfigForm_SuccessDirDesc;
            dlgBrowser.SelectedPath = txtSuccessfulFolder.Text.Trim();
            dlgBrowser.ShowDialog();

            if (dlgBrowser.SelectedPath != "") {
                txtSuccessfulFolder.Text = dlgBrowser.SelectedPath;
            }
        }

        /// <summary>
        /// Nastavenie adresara kde su neuspesne spracovane ucty.
        /// </summary>
        void SetFailedFolder() {
            // Same pattern for the failed-bills folder. Its description text is replaced before
            // each use.
            dlgBrowser.Description = Resources.ConfigForm_FailedDirDesc;
            dlgBrowser.SelectedPath = txtFailedFolder.Text.Trim();
            dlgBrowser.ShowDialog();

            if (dlgBrowser.SelectedPath != "") {
                txtFailedFolder.Text = dlgBrowser.SelectedPath;
            }
        }

        /// <summary>
        /// Handler pre btnWorkingFolder.Click udalost.
        /// </summary>
        void btnWorkingFolder_Click(object sender, EventArgs e) {
            SetWorkingFolder();
        }

        /// <summary>
        /// Handler pre btnSuccessfulFolder.Click udalost.
        /// </summary>
        void btnSuccessfulFolder_Click(object sender, EventArgs e) {
            SetSuccessfulFolder();
        }

        /// <summary>
        /// Handler pre btnFailedFolder.Click udalost.
        /// </summary>
        void btnFailedFolder_Click(object sender, EventArgs e) {
            SetFailedFolder();
        }

        /// <summary>
        /// Handler pre btnCancel.Click udalost.
        /// </summary>
        void btnCancel_Click(object sender, EventArgs e) {
            Cancel();
        }

        /// <summary>
        /// Handler pre btnOk.Click udalost.
        /// </summary>
        void btnOk_Click(object sender, EventArgs e) {
            // Saves and closes. The OK result set by SaveSettings stops the closing confirmation
            // from appearing.
            SaveSettings(true);
        }

        /// <summary>
        /// Handle pre Load udalost.
        /// </summary>
        void frmConfig_Load(object sender, EventArgs e) {
            // The whole load sequence runs here rather than in the constructor, so the form's
            // handle and size exist when LoadForm clamps and restores them.
            LoadForm();
        }

        /// <summary>
        /// Handler pre btnChangePass.Click udalost.
        /// </summary>
        void btnChangePass_Click(object sender, EventArgs e) {
            ChangePass();
        }

        /// <summary>
        /// Handler pre btnChangeUserPass.Click udalost.
        /// </summary>
        void btnChangeUserPass_Click(object sender, EventArgs e) {
            ChangeUserPass();
        }


        /// <summary>
        /// Handler pre btn...Leave udalost.
        /// </summary>
        void btnShowLeave(object sender, EventArgs e) {
            (sender as Button).Font = new Font((sender as Button).Font, FontStyle.Regular);
        }

        /// <summary>
        /// Handler pre btn...Enter udalost.
        /// </summary>
        void btnShowEnter(object sender, EventArgs e) {
            (sender as Button).Font = new Font((sender as Button).Font, FontStyle.Underline);
        }


        /// <summary>
        /// Handler pre Interval watcher udalost.
        /// </summary>
        void rbtnIntervalWatcher_CheckedChanged(object sender, EventArgs e) {
            // The interval fields are enabled only while interval watching is selected.
            // InitializeComponent starts them disabled to match the default file watcher.
            lblInterval.Enabled = rbtnIntervalWatcher.Checked;
            ntxtInterval.Enabled = rbtnIntervalWatcher.Checked;
        }

        /// <summary>
        /// Handler pre AfterSelect udalost.
        /// </summary>
        void treeView1_AfterSelect(object sender, TreeViewEventArgs e) {
            // Picks the panel by node name. "POS" chooses the embedded panel or the server panel
            // depending on GlobalGalviren.Embedded, the same rule ShowPanel uses.
            if (e.Node.Name == "Device") {
                pnlDevice.BringToFront();
            } else if (e.Node.Name == "POS") {
                if (GlobalGalviren.Embedded) {
                    pnlEmbedded.BringToFront();
                } else {
                    pnlPOS.BringToFront();
                }
            }
        }

        /// <summary>
        /// Handler pre udalost changed rbtnTCPIP a rbtnFileServer.
        /// </summary>
        void ServerTypeChanged(object sender, EventArgs e) {
            // The four server groups share location (0,10) in pnlPOS. Showing only the group for
            // the checked radio makes them take turns in that space.
            grpFileServer.Visible = rbtnFileServer.Checked;
            grpTCPIPServer.Visible = rbtnTCPIP.Checked;
            grpCloudServer.Visible = rbtnCloudServer.Checked;
            grpPomServer.Visible = rbtnPomServer.Checked;

            // When POS Mobile is chosen and no token is stored, the stored destination group is
            // copied in as the token. Example: stored token empty and group "abc" puts "abc" in
            // the box. The check reads Config, so a token typed but not yet saved is overwritten.
            if (rbtnPomServer.Checked && string.IsNullOrEmpty(Config.PomAccessToken) && !String.IsNullOrEmpty(Config.MirovikDestinationGroup)) {
                txtPomAccessToken.Text = Config.MirovikDestinationGroup;
            }
        }

        /// <summary>
        /// Handler pre udalost btnShowDevice a btnShowPOSManager.Click.
        /// </summary>
        void btnShowPanel(object sender, EventArgs e) {
            // Compares the sender by reference, so only these two image buttons switch panels.
            // Other senders do nothing.
            if (sender == ibtnShowDevice) {
                ShowPanel(PanelType.Device);
            } else if (sender == ibtnShowPOSManager) {
                ShowPanel(PanelType.Server);
            }
        }

        /// <summary>
        /// Zobrazeny panel.
        /// </summary>
        public PanelType ShowedPanel {
            // ShowHelp reads this to choose the help topic, and ShowPanel updates it.
            get {
                return showedPanel;
            }
            set {
                showedPanel = value;
            }
        }


        /// <summary>
        /// Zobrazi dany panel.
        /// </summary>
        /// <param name="type">Typ panelu.</param>
        public void ShowPanel(PanelType type) {
            // None is treated as Server, so a panel is always brought to front.
            if (type == PanelType.None) {
                type = PanelType.Server;
            }
            switch (type) {
                // The three panels overlap in pnlMainPanel. BringToFront puts the chosen one on
                // top and the title label is updated to match.
                case PanelType.Device: {
                        pnlDevice.BringToFront();
                        lblConfigTitle.Text = Resources.DeviceSettings;
                        ShowedPanel = type;
                        break;
                    }
                case PanelType.Server: {
                        if (GlobalGalviren.Embedded) {
                            pnlEmbedded.BringToFront();
                        } else {
                            pnlPOS.BringToFront();
                        }
                        lblConfigTitle.Text = Resources.Settings_GlobalDesc;
                        ShowedPanel = type;
                        break;
                    }
            }
        }

        /// <summary>
        /// Handler pre udalost button1.Click
        /// </summary>
        private void button1_Click(object sender, EventArgs e) {
            // Opens the application data folder in Explorer, quoting the path so spaces survive.
            // button1 and button4 both use this handler.
            System.Diagnostics.Process.Start("explorer", string.Format("\"{0}\"", GlobalGalviren.AppDataPath));
        }

        /// <summary>
        /// Handler pre udalost. Zatvaranie formulara.
        /// </summary>
        private void frmConfig2_FormClosing(object sender, FormClosingEventArgs e) {
            // The question is asked only when DialogResult is Cancel. Answering no sets e.Cancel
            // and keeps the form open, and a save sets OK first so it closes without asking.
            if (DialogResult == System.Windows.Forms.DialogResult.Cancel) {
                if (!GlobalGalviren.GalvirenMsg.ShowQuestionBox(this, Resources.ConfigForm_CloseQuestion)) {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Handler pre udalosti chkAllowChangeAppFolderPath.CheckedChanged
        /// </summary>
        private void chkAllowChangeAppFolderPath_CheckedChanged(object sender, EventArgs e) {
            // The path box becomes editable only while manual change is allowed. The box starts
            // read-only from InitializeComponent.
            txtConfigFileFullName.ReadOnly = !chkAllowChangeAppFolderPath.Checked;
        }

        /// <summary>
        /// Handler pre udalosti chkAllowAppDataPathChangeEmbedded.CheckedChanged
        /// </summary>
        private void chkAllowAppDataPathChangeEmbedded_CheckedChanged(object sender, EventArgs e) {
            // Same rule for the embedded data path box.
            txtAppData2.ReadOnly = !chkAllowAppDataPathChangeEmbedded.Checked;
        }

        /// <summary>
        /// Handler pre udalosti ibtnQuestion.ButtonClick
        /// </summary>
        private void ShowHelp(object sender, EventArgs e) {
            // The help topic is "settings-device" on the device panel and "settings-global" for
            // every other panel.
            string cislo = "settings-global";
            if (ShowedPanel == PanelType.Device) {
                cislo = "settings-device";
            }

            GlobalGalviren.NavigateHelp(cislo);
        }

        /// <summary>
        /// Wired to the KeyDown of many controls but does nothing. F1 is handled by
        /// frmConfig2_KeyDownForm.
        /// </summary>
        private void frmConfig2_KeyDown(object sender, KeyEventArgs e) {
        }

        /// <summary>
        /// Only forwards messages to the base form.
        /// </summary>
        protected override void WndProc(ref Message m) {
            base.WndProc(ref m);
        }

        /// <summary>
        /// Chytanie specialnych klaves pre cely formular.
        /// </summary>
        private void frmConfig2_KeyDownForm(object sender, KeyEventArgs e) {
            // KeyPreview is true, so the form receives F1 before the focused control and help
            // opens from anywhere in the form.
            if (e.KeyCode == Keys.F1) {
                ShowHelp(this, e);
            }
        }

        /// <summary>
        /// Ulozi styly pre tento formular.
        /// </summary>
        void SaveStyles() {
            try {
                // Size and location are stored only in the Normal state, so a maximized window
                // does not overwrite the saved normal bounds.
                if (WindowState == FormWindowState.Normal) {
                    GlobalGalviren.ConfigStyle.ConfigFromSize = Size;
                    GlobalGalviren.ConfigStyle.ConfigFromLocation = Location;
                }

                // The style file is saved on every close. A failure is logged without a dialog
                // (false).
                GlobalGalviren.ConfigStyle.Save();
            } catch (Exception ex) {
                GlobalGalviren.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Nacita styly pre tento formular.
        /// </summary>
        void LoadStyles() {
            try {
                // The saved size is always restored. LoadForm clamps it to the screen afterwards.
                if (GlobalGalviren.ConfigStyle.ConfigFromSize != null) {
                    Size = GlobalGalviren.ConfigStyle.ConfigFromSize.Value;
                }
                // A saved location is used only in embedded mode, by switching StartPosition to
                // Manual. Otherwise the form keeps CenterScreen.
                if (GlobalGalviren.ConfigStyle.ConfigFromLocation != null && GlobalGalviren.Embedded) {
                    StartPosition = FormStartPosition.Manual;
                    Location = GlobalGalviren.ConfigStyle.ConfigFromLocation.Value;
                }

            } catch (Exception ex) {
                // Errors are logged without a dialog, using the exception text as the message.
                GlobalGalviren.HandleException(ex, false, ex.Message);
            }
        }

        private void frmConfig2_FormClosed(object sender, FormClosedEventArgs e) {
            // Runs after closing is confirmed, so a close cancelled by the question does not save
            // the styles.
            SaveStyles();
        }

        private void button2_Click(object sender, EventArgs e) {
            // Opens a folder named from a fixed prefix plus Country.CodeForPaths under the user's
            // temp path. button2 and button3 both use this handler.
            System.Diagnostics.Process.Start("explorer", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "POSManager" + Country.CodeForPaths));            
        }

        private void tabDevices_SelectedIndexChanged(object sender, EventArgs e) {

        }

        private void mnuAddDevice_Click(object sender, EventArgs e) {
            // A blank device tab is added, then the device panel is brought up so the new tab is
            // visible.
            AddDevice(null);
            ShowPanel(PanelType.Device);
        }

        private void mnuDeleteDevice_Click(object sender, EventArgs e) {
            // The device panel is shown first, so the tab the confirmation names is the one on
            // screen.
            ShowPanel(PanelType.Device);
            RemoveDevice(tabDevices.SelectedTab);
        }

        void RemoveDevice(TabPage tab) {
            // With no tab selected, the user is told so and nothing is removed.
            if (tab == null) {
                GlobalGalviren.GalvirenMsg.ShowInfoBox(Resources.NoDeviceSelected);
                return;
            }
            // Asks for confirmation using the tab's text. A no answer keeps the tab.
            if (!GlobalGalviren.GalvirenMsg.ShowQuestionBox(string.Format(Resources.ConfigForm_RemoveDeviceQuestion, tab.Text))) {
                return;
            }
            // Removing the tab only changes the form. Config drops the device at the next
            // SaveSettings, when the list is rebuilt from the tabs.
            tabDevices.TabPages.Remove(tab);
        }

        public void AddDevice(ConfigDevice device) {
            // The title is computed before null is replaced. Codes are joined with ", ", so codes
            // "A1" and "B2" give "A1, B2", while null or no codes gives the generic device text.
            var tab = new TabPage(device!=null && device.Codes.Count>0 ? GlobalGalviren.Join(device.Codes,", ") :  Resources.Device);
            var ctrlDevice = new Forms.ctrlConfigDevice();
            // A null device becomes a new default ConfigDevice, so SetConfig always receives an
            // object.
            if (device == null) {
                device = new ConfigDevice();
            }
            ctrlDevice.SetConfig(device);
            ctrlDevice.Dock = DockStyle.Fill;
            ctrlDevice.BackColor = Color.White;
            // The control keeps a reference to its own tab page.
            ctrlDevice.TabPageContainer = tab;
            tab.Controls.Add(ctrlDevice);
            // The tab is added only after the control is docked inside it, so SaveSettings finds
            // the control when it walks the tab's controls.
            tabDevices.TabPages.Add(tab);
        }

        private void ibtnContextMenuShow_ButtonClick(object sender, EventArgs e) {
            // Shows the add/remove menu at the mouse position and switches to the device panel.
            cmnuDevice.Show(Cursor.Position);
            ShowPanel(PanelType.Device);
        }

        private void chkLogTemp_CheckedChanged(object sender, EventArgs e) {
            // The two embedded log detail options are enabled only while embedded logging is on.
            chkEmbeddedLogAll.Enabled = chkLogTemp.Checked;
            chkEmbeddedLogBills.Enabled = chkLogTemp.Checked;
        }

        private void chkServerLog_CheckedChanged(object sender, EventArgs e) {
            // The server log detail options follow chkServerLog in the same way.
            chkServerLogBills.Enabled = chkServerLog.Checked;
            chkServerLogAll.Enabled = chkServerLog.Checked;
        }

        private void btnCloudTestConnection_Click(object sender, EventArgs e) {
            try {
                // CreateHub blocks this UI thread until the hub connects or about 15 seconds pass
                // after initialization.
                var hub = CreateHub();

                // The hub is used only to prove a connection and is disposed at once.
                hub.Dispose();
                GlobalGalviren.GalvirenMsg.ShowInfoBox(string.Format(Resources.CloudTestSucessful));
            } catch (Exception ex) {
                // A timeout or connection error is reported with a dialog (true).
                GlobalGalviren.HandleException(ex, true);
            }
        }

        /// <summary>
        /// Aktiluje registraciu ak je/bola urobena...
        /// </summary>
        private void ValidateRegistration() {
            // Without a destination group there is nothing to validate, and the label stays as it
            // was.
            if (String.IsNullOrEmpty(txtCloudDestinationGroup.Text)) {
                return;
            }

            string waitingMsg = Resources.CloudValidationStarted;
            lblCloudDestinationGroupState.Text = waitingMsg + "...";
            lblCloudDestinationGroupState.ForeColor = Color.Blue;

            // The registration button is hidden and disabled while validation runs. The result
            // decides whether it comes back.
            btnCloudRegistration.Visible = false;
            btnCloudRegistration.Enabled = false;

            //nech je na predu ked nabehne
            btnCloudRegistration.BringToFront();

            // validationEnds is shared by the two tasks below and guarded by lockState. Once it is
            // set, the dots task stops.
            bool validationEnds = false;
            object lockState = new object();

            // Animates the status label every 700 ms until validation ends.
            var tskCountDots = new System.Threading.Tasks.Task(() => {
                try {
                    int no = 3;
                    while (!validationEnds) {
                        // The flag is checked again inside the lock, and Invoke runs while the
                        // lock is held. Once the result task has set the flag, no further dot
                        // update reaches the label.
                        lock (lockState) {
                            if (!validationEnds) {
                                Invoke(new EventHandler((s, ee) => {
                                    // Dot count is no % 5, and PadLeft never shortens ".". So no =
                                    // 3, 4, 5, 6, 7 gives 3, 4, 1, 1 and 2 dots.
                                    lblCloudDestinationGroupState.Text = waitingMsg + ".".PadLeft((no % 5), '.');    
                                }));
                            }
                            no++;
                        }
                        // The sleep runs outside the lock, so the result task can take the lock
                        // between updates.
                        System.Threading.Thread.Sleep(700);
                    }
                } catch (Exception) {
                    
                }
            });
            tskCountDots.Start();

            // Runs CreateHub off the UI thread, because CreateHub can wait about 15 seconds for a
            // connection.
            new Task(() => {

                try {
                    var hub = CreateHub();

                    // The flag is set before the result is posted, so the dots task makes no
                    // further update after the result appears.
                    lock (lockState) {
                        validationEnds = true;                        
                    }
                    Invoke(new EventHandler((s, ee) => {
                        string resultMsg = "";
                        Color resultColor = Color.Black;
                        bool registrationVisible = false;
                        bool registratioEnabled = false;
                        // NotFound turns the label red and shows and enables the button so the
                        // user can register again. Online is green with the button hidden.
                        // Deaktive, Block and Offline are red with the button hidden. Any other
                        // state leaves an empty black message.
                        switch (hub.ClientState.ClientKeyState) {
                            case ClientState.NotFound:
                                resultMsg = Resources.CloudTest_NotFound;
                                resultColor = Color.Red;
                                registratioEnabled = true;
                                registrationVisible = true;
                                break;
                            case ClientState.Online:
                                resultMsg = Resources.CloudTest_Online;
                                resultColor = Color.Green;
                                registratioEnabled = false;
                                registrationVisible = false;
                                break;
                            case ClientState.Deaktive:
                                resultMsg = Resources.CloudTest_Deactive;
                                resultColor = Color.Red;
                                registratioEnabled = false;
                                registrationVisible = false;
                                break;
                            case ClientState.Block:
                                resultMsg = Resources.CloudTest_Block;
                                resultColor = Color.Red;
                                registratioEnabled = false;
                                registrationVisible = false;
                                break;
                            case ClientState.Offline:
                                resultMsg = Resources.CloudTest_Offline;
                                resultColor = Color.Red;
                                registratioEnabled = false;
                                registrationVisible = false;
                                break;
                        }

                        // The final label update is queued from inside the Invoke'd delegate, so
                        // it runs once the current UI message finishes.
                        BeginInvoke(new EventHandler((o, e) => {
                            lblCloudDestinationGroupState.Text = resultMsg;
                            lblCloudDestinationGroupState.ForeColor = resultColor;
                            btnCloudRegistration.Visible = registrationVisible;
                            btnCloudRegistration.Enabled = registratioEnabled;                          
                        }));
                    }));

                    // The state is read inside the Invoke, and only after Invoke returns is the
                    // hub disposed.
                    hub.Dispose();
                } catch (Exception ex) {
                    // Any failure, including the timeout from CreateHub, stops the dots, logs
                    // without a dialog and shows the exception text in red. The registration
                    // button stays hidden and disabled.
                    lock (lockState) {
                        validationEnds = true;
                    }
                    GlobalGalviren.HandleException(ex, false);
                    BeginInvoke(new EventHandler((o, e) => {
                        lblCloudDestinationGroupState.Text = ex.Message;
                        lblCloudDestinationGroupState.ForeColor = Color.Red;
                    }));
                }
            }).Start();
        }

        private void btnCloudRegistration_Click(object sender, EventArgs e) {
            // The button stays disabled from here on. The success path hides it and the error path
            // does not re-enable it.
            btnCloudRegistration.Enabled = false;

            string waitingMsg = Resources.CloudValidationInProgress;
            lblCloudDestinationGroupState.Text = waitingMsg + "...";
            lblCloudDestinationGroupState.ForeColor = Color.Blue;

            // no is captured by the progress callback. Dots are (no % 4) + 1, so no = 3, 4, 5, 6
            // gives 4, 1, 2 and 3 dots.
            int no = 3;
            // Uses the text box values for URL and client key, not the stored Config values.
            RegisterInCloud(txtCloudUrl.Text, txtClientKey.Text,
                () => {
                    BeginInvoke(new EventHandler((o, ee) => {
                        lblCloudDestinationGroupState.Text = waitingMsg + ".".PadLeft((no % 4) + 1 , '.');
                    }));
                    no++;
                },
                args => {
                    // Success runs on the UI thread: the new group goes into the box, then
                    // SaveSettings(false) validates and persists it without closing, then the
                    // label turns green and the button is hidden.
                    Invoke(new EventHandler((s, ee) => {
                        txtCloudDestinationGroup.Text = args.NewDestinationGroup;
                        SaveSettings(false);
                        lblCloudDestinationGroupState.Text = Resources.CloudValidationSuccess;
                        lblCloudDestinationGroupState.ForeColor = Color.Green;
                        btnCloudRegistration.Visible = false;
                    }));
                },
                ex => {
                    // On error the group box is cleared in the form only, since nothing is saved,
                    // and the message is shown in red.
                    BeginInvoke(new EventHandler((o, eee) => {
                        txtCloudDestinationGroup.Text = "";
                        lblCloudDestinationGroupState.Text = ex.Message;
                        lblCloudDestinationGroupState.ForeColor = Color.Red;
                    }));
                },
                true
            );
        }

        /// <summary>
        /// Reports results only through the callbacks, which are started with delegate BeginInvoke
        /// and so run off the caller's thread. Callers must marshal them to the UI themselves, as
        /// btnCloudRegistration_Click does.
        /// </summary>
        public static void RegisterInCloud(string cloudUrl, string clientKey, Action progress, Action<MessagingServerHub.ClientRegistrationSucessfullEventArgs> newDestinationGroup, Action<GalvirenMirovikException> registrationError, bool showError) {
            // registrationEnds is shared by the progress task, both hub event handlers and the
            // catch block, and guarded by lockState.
            bool registrationEnds = false;
            object lockState = new object();
            //v samostatnom vlakne zobrazi milion bodiek...
            var task = new System.Threading.Tasks.Task(() => {
                try {
                    // Calls progress every 700 ms until any outcome sets the flag. A null progress
                    // makes the loop only wait.
                    while (!registrationEnds) {
                        lock (lockState) {
                            if (!registrationEnds && progress != null) {
                                progress.BeginInvoke(null, null);
                            }
                        }
                        System.Threading.Thread.Sleep(700);
                    }
                } catch (Exception) {
                }
            });
            task.Start();

            MessagingServerHub hub = null;
            try {
                // CreateHub runs on the calling thread. When called from a button click, the UI is
                // blocked until the hub connects or times out, and the queued progress updates
                // appear afterwards.
                hub = CreateHub(cloudUrl, clientKey);

                //ak je zaregistrovany klient, vratit nazov free destination group...
                hub.ClientRegistrationSucessfullEvent += (ss, args) => {
                    lock (lockState) {
                        registrationEnds = true;
                    }
                    hub.Dispose();
                    newDestinationGroup.BeginInvoke(args, null, null);
                };

                //ak klient uz nemoze byt zaregistrovany...
                hub.ReceiveAnswerEvent += (packet, job, ex) => {
                    lock (lockState) {
                        registrationEnds = true;
                    }
                    hub.Dispose();
                    registrationError.BeginInvoke(ex, null, null);
                };

                // Only sends the request and then returns. One of the two handlers above delivers
                // the outcome later.
                hub.GetFreeDestinationGroup();
            } catch (Exception ex) {
                // A failure while connecting or subscribing stops the progress and disposes a hub
                // that was already created.
                lock (lockState) {
                    registrationEnds = true;
                }
                if (hub != null) {
                    hub.Dispose();
                }
                // Setup failures are wrapped into a GalvirenMirovikException that carries only the
                // message, so registrationError receives one exception type on every failure path.
                registrationError.BeginInvoke(new GalvirenMirovikException() { EventType = System.Diagnostics.TraceEventType.Error, Message = ex.Message}, null, null);
                // The exception is logged, and shown only when showError is true.
                GlobalGalviren.HandleException(ex, showError);
            }
        }

        public MessagingServerHub CreateHub() {
            // Builds a hub from the text box values, not from the stored Config.
            return CreateHub(txtCloudUrl.Text, txtClientKey.Text);
        }

        /// <summary>
        /// Connects a new hub and waits until it is usable. Initialization runs through
        /// GlobalGalviren.RunTask and is awaited, so the calling thread is blocked for the whole
        /// call, even when it is the UI thread. On success the caller owns the returned hub and
        /// must dispose it. On timeout the hub is disposed here and a TimeoutException is thrown.
        /// </summary>
        public static MessagingServerHub CreateHub(string cloudUrl, string clientKey) {
            bool connected = false;

            MessagingServerHub hub = null;

            // runTime is reset after Initialize finishes, so the 15 second wait starts after
            // initialization. Example: a 3 second initialization allows up to about 18 seconds in
            // total.
            var runTime = DateTime.Now;

            GlobalGalviren.RunTask(() => {
                hub = new MessagingServerHub(clientKey);
                hub.Initialize(true, "", null, cloudUrl);
                
                runTime = DateTime.Now;
            }).Wait();

            while ((DateTime.Now - runTime).TotalSeconds < 15) {
                // A hub counts as usable only when it is connected and has received
                // MMSServerStateData. The state is checked every 100 ms.
                if (hub.IsConnected && hub.MMSServerStateData != null) {
                    connected = true;
                    break;
                }
                System.Threading.Thread.Sleep(100);
            }

            if (!connected) {
                hub.Dispose();
                throw new TimeoutException(Resources.CloudValidationTimeout);
            }

            return hub;
        }

        /// <summary>
        /// Wired to btnTestPomServer, which InitializeComponent hides.
        /// </summary>
        private void btnTestPomServer_Click(object sender, EventArgs e) {
        }

        /// <summary>
        /// InitializeComponent wires this _1 name to the button. It only forwards to the handler
        /// that LoadForm also calls directly.
        /// </summary>
        private void btnCloudRegistration_Click_1(object sender, EventArgs e) {
            btnCloudRegistration_Click(sender, e);
        }

        /// <summary>
        /// Same forwarding for the cloud test button.
        /// </summary>
        private void btnCloudTestConnection_Click_1(object sender, EventArgs e) {
            btnCloudTestConnection_Click(sender, e);
        }
        #endregion

        #region Ovladacie prvky

        /// <summary>
        /// Kontajner komponentov formulara.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private GroupBox grpAdvancedSettings;
        /// <summary>
        /// One folder dialog shared by the three folder pickers. Each picker sets its own
        /// description before showing it.
        /// </summary>
        private FolderBrowserDialog dlgBrowser;
        private Button btnCancel;
        private Button btnOk;
        private Label label8;
        private CheckBox chkBalloonActive;
        private CheckBox chkPrintCopyLastBillAuto;
        private Button btnChangePass;
        private CheckBox chkAllowNegativeItem;
        /// <summary>
        /// Shared tooltip component with a 15000 ms display time, 500 ms initial delay and 100 ms
        /// reshow delay, set in InitializeComponent.
        /// </summary>
        private ToolTip tt;
        private CheckBox chkBillType;
        private CheckBox chkAllowReports;
        /// <summary>
        /// Server panel. It overlaps pnlDevice and pnlEmbedded inside pnlMainPanel, and ShowPanel
        /// brings one of them to front.
        /// </summary>
        private Panel pnlPOS;
        private Panel pnlDevice;
        private GroupBox groupBox3;
        private RadioButton rbtnTCPIP;
        private RadioButton rbtnFileServer;
        /// <summary>
        /// Embedded-mode replacement for pnlPOS, chosen whenever GlobalGalviren.Embedded is true.
        /// </summary>
        private Panel pnlEmbedded;
        private CheckBox chkNotifyIcon;
        private GroupBox groupBox1;
        private CheckBox chkEmbeddedNotifiIcon;
        private CheckBox chkEmbeddedBallon;
        private Label lblConfigFileFullName;
        private CheckBox chkEmbeddedAllowReports;
        private Button btnUserPassword;
        private Button btnUserPasswordEmbedded;
        private Label label11;
        private Label lblConfigTitle;
        private Label label12;
        /// <summary>
        /// Holds the three overlapping panels. The constructor draws its border in the form's
        /// color.
        /// </summary>
        private GalvirenBorderPanel pnlMainPanel;
        private Button button1;
        private Button button4;
        private Label lblAppData2;
        private CheckBox chkAllowUserFunctions;
        private CheckBox chkAllowsFunctionsEmbedded;
        private Label lblVersion;
        private CheckBox chkAutomaticPortControl;
        private CheckBox chkAutomaticPortControlEmbedded;
        private TextBox txtConfigFileFullName;
        private TextBox txtAppData2;
        private CheckBox chkAllowChangeAppFolderPath;
        private CheckBox chkAllowAppDataPathChangeEmbedded;
        private Galviren.Forms.ImageButton ibtnShowPOSManager;
        private Galviren.Forms.ImageButton ibtnShowDevice;
        private Galviren.Forms.ImageButton imageButton2;
        private Galviren.Forms.ImageButton imageButton3;
        private Label label13;
        private Label label10;
        private Label label14;
        private Label label15;
        private CheckBox chkAllowUserTestSale;
        private Galviren.Forms.ImageButton ibtnQuestion;
        /// <summary>
        /// Embedded-panel checkbox stored in Config.Embedded.KeepSerialPortOpen.
        /// chkKeepSerialPortOpen2 is the server-panel one.
        /// </summary>
        private CheckBox chkKeepSerialPortOpen;
        private CheckBox chkLogTemp;
        private CheckBox chkServerLog;
        private Button button2;
        private Button button3;
        /// <summary>
        /// One tab per device, each holding a docked ctrlConfigDevice. SaveSettings builds
        /// Config.ConfigDevices from these tabs.
        /// </summary>
        private TabControl tabDevices;
        private ContextMenuStrip cmnuDevice;
        private Galviren.Forms.ImageButton ibtnContextMenuShow;
        private ToolStripMenuItem mnuAddDevice;
        private ToolStripMenuItem mnuDeleteDevice;
        private CheckBox chkPrintCopyLastBillAutoEmbedded;
        private CheckBox chkOpenDrawerBeforeSaleEmbedded;
        private CheckBox chkOpenDrawerBeforeSale;
        private CheckBox chkServerLogAll;
        private CheckBox chkServerLogBills;
        private CheckBox chkEmbeddedLogAll;
        private CheckBox chkEmbeddedLogBills;
        private RadioButton rbtnCloudServer;
        private CheckBox chkKeepSerialPortOpen2;
        private RadioButton rbtnPomServer;
        private GroupBox grpPomServer;
        private TextBox txtPomAccessToken;
        private TextBox txtPomURL;
        private Label lblPomKod;
        private Label lblPomURL;
        private Label lblPomStatus;
        private Button btnTestPomServer;
        private GroupBox grpFileServer;
        private Button btnFailedFolder;
        private Button btnSuccessfulFolder;
        /// <summary>
        /// Checked by default in InitializeComponent. LoadSettings sets only the interval radio, so
        /// this default decides file watching.
        /// </summary>
        private RadioButton rbtnFileWatcher;
        private TextBox txtFailedFolder;
        private TextBox txtSuccessfulFolder;
        /// <summary>
        /// Retry wait in milliseconds: default 1000, no negatives, and zero not valid.
        /// </summary>
        private Galviren.Forms.NumericTextBox ntxtRepeatTimeout;
        private RadioButton rbtnIntervalWatcher;
        private Label label7;
        private TextBox txtWorkingFolder;
        private Label label4;
        private Label label3;
        private Label label1;
        private Button btnWorkingFolder;
        /// <summary>
        /// Retry count: two digits, default 3, and zero allowed.
        /// </summary>
        private Galviren.Forms.NumericTextBox ntxtRepeatNo;
        private Label label6;
        /// <summary>
        /// Check interval in milliseconds, default 1000, enabled only while interval watching is
        /// selected.
        /// </summary>
        private Galviren.Forms.NumericTextBox ntxtInterval;
        private Label lblInterval;
        private GroupBox grpCloudServer;
        private TextBox txtClientKey;
        /// <summary>
        /// Reconnect interval in milliseconds: default 10000, maximum 1115535, visible only in
        /// debug mode.
        /// </summary>
        private NumericUpDown nudCloudReconectInterval;
        private TextBox txtCloudUrl;
        private Button btnCloudRegistration;
        private Label label2;
        private Label lblClientKey;
        private Label lblCloudUrl;
        private Label lblCloudReconectInterval;
        /// <summary>
        /// Status line that ValidateRegistration and the registration handler write to from
        /// background callbacks.
        /// </summary>
        private Label lblCloudDestinationGroupState;
        private Button btnCloudTestConnection;
        /// <summary>
        /// Read-only in InitializeComponent. LoadForm makes it editable only in debug mode.
        /// </summary>
        private TextBox txtCloudDestinationGroup;
        private GroupBox grpTCPIPServer;
        /// <summary>
        /// Port from 0 to 65535, default 21209, saved as Config.POSServerPort.
        /// </summary>
        private NumericUpDown nudPOSPort;
        private TextBox txtPOSServerIP;
        private Label label5;
        private Label label9;

        /// <summary>
        /// Uvolnenie pouzitych zdrojov.
        /// </summary>
        protected override void Dispose(bool disposing) {
            // The components container owns the tooltip and the context menu, so they are released
            // only on an explicit dispose, before the base form disposes the controls.
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Vytvorenie a rozlozenie ovladacich prvkov formulara.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmConfig2));
            this.dlgBrowser = new FolderBrowserDialog();
            this.tt = new ToolTip(this.components);
            this.imageButton3 = new Galviren.Forms.ImageButton();
            this.imageButton2 = new Galviren.Forms.ImageButton();
            this.ibtnShowPOSManager = new Galviren.Forms.ImageButton();
            this.ibtnShowDevice = new Galviren.Forms.ImageButton();
            this.cmnuDevice = new ContextMenuStrip(this.components);
            this.mnuAddDevice = new ToolStripMenuItem();
            this.mnuDeleteDevice = new ToolStripMenuItem();
            this.label8 = new Label();
            this.rbtnFileServer = new RadioButton();
            this.rbtnTCPIP = new RadioButton();
            this.btnUserPassword = new Button();
            this.btnChangePass = new Button();
            this.label13 = new Label();
            this.label10 = new Label();
            this.chkAllowChangeAppFolderPath = new CheckBox();
            this.txtConfigFileFullName = new TextBox();
            this.chkAllowUserTestSale = new CheckBox();
            this.chkAutomaticPortControl = new CheckBox();
            this.chkAllowUserFunctions = new CheckBox();
            this.button1 = new Button();
            this.lblConfigFileFullName = new Label();
            this.chkAllowReports = new CheckBox();
            this.chkAllowNegativeItem = new CheckBox();
            this.label15 = new Label();
            this.btnUserPasswordEmbedded = new Button();
            this.label14 = new Label();
            this.chkAllowAppDataPathChangeEmbedded = new CheckBox();
            this.txtAppData2 = new TextBox();
            this.chkAutomaticPortControlEmbedded = new CheckBox();
            this.button4 = new Button();
            this.lblAppData2 = new Label();
            this.chkAllowsFunctionsEmbedded = new CheckBox();
            this.chkEmbeddedAllowReports = new CheckBox();
            this.chkKeepSerialPortOpen = new CheckBox();
            this.button2 = new Button();
            this.button3 = new Button();
            this.chkOpenDrawerBeforeSaleEmbedded = new CheckBox();
            this.chkOpenDrawerBeforeSale = new CheckBox();
            this.chkServerLogBills = new CheckBox();
            this.chkServerLogAll = new CheckBox();
            this.chkEmbeddedLogAll = new CheckBox();
            this.chkEmbeddedLogBills = new CheckBox();
            this.rbtnCloudServer = new RadioButton();
            this.chkKeepSerialPortOpen2 = new CheckBox();
            this.txtPomAccessToken = new TextBox();
            this.txtPomURL = new TextBox();
            this.lblPomKod = new Label();
            this.lblPomURL = new Label();
            this.btnTestPomServer = new Button();
            this.rbtnPomServer = new RadioButton();
            this.nudPOSPort = new NumericUpDown();
            this.txtPOSServerIP = new TextBox();
            this.label5 = new Label();
            this.label9 = new Label();
            this.rbtnFileWatcher = new RadioButton();
            this.ntxtRepeatTimeout = new Galviren.Forms.NumericTextBox();
            this.rbtnIntervalWatcher = new RadioButton();
            this.label7 = new Label();
            this.ntxtRepeatNo = new Galviren.Forms.NumericTextBox();
            this.label6 = new Label();
            this.txtClientKey = new TextBox();
            this.nudCloudReconectInterval = new NumericUpDown();
            this.txtCloudUrl = new TextBox();
            this.btnCloudRegistration = new Button();
            this.label2 = new Label();
            this.lblClientKey = new Label();
            this.lblCloudUrl = new Label();
            this.lblCloudReconectInterval = new Label();
            this.btnCloudTestConnection = new Button();
            this.txtCloudDestinationGroup = new TextBox();
            this.lblConfigTitle = new Label();
            this.label11 = new Label();
            this.lblVersion = new Label();
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.label12 = new Label();
            this.ibtnQuestion = new Galviren.Forms.ImageButton();
            this.pnlMainPanel = new GalvirenBorderPanel();
            this.pnlPOS = new Panel();
            this.grpAdvancedSettings = new GroupBox();
            this.chkServerLog = new CheckBox();
            this.chkNotifyIcon = new CheckBox();
            this.chkBillType = new CheckBox();
            this.chkPrintCopyLastBillAuto = new CheckBox();
            this.chkBalloonActive = new CheckBox();
            this.grpCloudServer = new GroupBox();
            this.lblCloudDestinationGroupState = new Label();
            this.grpTCPIPServer = new GroupBox();
            this.grpPomServer = new GroupBox();
            this.lblPomStatus = new Label();
            this.grpFileServer = new GroupBox();
            this.btnFailedFolder = new Button();
            this.btnSuccessfulFolder = new Button();
            this.txtFailedFolder = new TextBox();
            this.txtSuccessfulFolder = new TextBox();
            this.txtWorkingFolder = new TextBox();
            this.label4 = new Label();
            this.label3 = new Label();
            this.label1 = new Label();
            this.btnWorkingFolder = new Button();
            this.ntxtInterval = new Galviren.Forms.NumericTextBox();
            this.lblInterval = new Label();
            this.pnlDevice = new Panel();
            this.tabDevices = new TabControl();
            this.groupBox3 = new GroupBox();
            this.pnlEmbedded = new Panel();
            this.groupBox1 = new GroupBox();
            this.chkPrintCopyLastBillAutoEmbedded = new CheckBox();
            this.chkEmbeddedNotifiIcon = new CheckBox();
            this.chkEmbeddedBallon = new CheckBox();
            this.chkLogTemp = new CheckBox();
            this.ibtnContextMenuShow = new Galviren.Forms.ImageButton();
            this.cmnuDevice.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudPOSPort)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudCloudReconectInterval)).BeginInit();
            this.pnlMainPanel.SuspendLayout();
            this.pnlPOS.SuspendLayout();
            this.grpAdvancedSettings.SuspendLayout();
            this.grpCloudServer.SuspendLayout();
            this.grpTCPIPServer.SuspendLayout();
            this.grpPomServer.SuspendLayout();
            this.grpFileServer.SuspendLayout();
            this.pnlDevice.SuspendLayout();
            this.pnlEmbedded.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();

            this.tt.AutoPopDelay = 15000;
            this.tt.InitialDelay = 500;
            this.tt.ReshowDelay = 100;

            this.imageButton3.BackColor = Color.FromArgb(81, 145, 207);
            this.imageButton3.ButtonDisableImage = null;
            this.imageButton3.ButtonImage = Resources.quit_32x32;
            this.imageButton3.ButtonText = "Zatvoriť";
            this.imageButton3.Location = new Point(402, 12);
            this.imageButton3.Margin = new Padding(4);
            this.imageButton3.Name = "imageButton3";
            this.imageButton3.Size = new Size(102, 36);
            this.imageButton3.TabIndex = 36;
            this.tt.SetToolTip(this.imageButton3, "Zatvoriť formulár bez uloženia nastavenia");
            this.imageButton3.ToolTip = "Zatvoriť formulár bez uloženia nastavenia";
            this.imageButton3.ButtonClick += new EventHandler(this.btnCancel_Click);
            this.imageButton3.KeyDown += new KeyEventHandler(this.frmConfig2_KeyDown);

            this.imageButton2.BackColor = Color.FromArgb(81, 145, 207);
            this.imageButton2.ButtonDisableImage = null;
            this.imageButton2.ButtonImage = Resources.save_32x32;
            this.imageButton2.ButtonText = "Uložiť";
            this.imageButton2.Location = new Point(277, 12);
            this.imageButton2.Margin = new Padding(4);
            this.imageButton2.Name = "imageButton2";
            this.imageButton2.Size = new Size(95, 36);
            this.imageButton2.TabIndex = 35;
            this.tt.SetToolTip(this.imageButton2, "Uložiť nastavenia a zatvoriť formulár");
            this.imageButton2.ToolTip = "Uložiť nastavenia a zatvoriť formulár";
            this.imageButton2.ButtonClick += new EventHandler(this.btnOk_Click);
            this.imageButton2.KeyDown += new KeyEventHandler(this.frmConfig2_KeyDown);

            this.ibtnShowPOSManager.BackColor = Color.FromArgb(81, 145, 207);
            this.ibtnShowPOSManager.ButtonDisableImage = null;
            this.ibtnShowPOSManager.ButtonImage = Resources.settings3_32x32;
            this.ibtnShowPOSManager.ButtonText = "Všeobecné";
            this.ibtnShowPOSManager.Location = new Point(12, 12);
            this.ibtnShowPOSManager.Margin = new Padding(4);
            this.ibtnShowPOSManager.Name = "ibtnShowPOSManager";
            this.ibtnShowPOSManager.Size = new Size(120, 36);
            this.ibtnShowPOSManager.TabIndex = 33;
            this.tt.SetToolTip(this.ibtnShowPOSManager, "Všeobecné nastavenia");
            this.ibtnShowPOSManager.ToolTip = "Všeobecné nastavenia";
            this.ibtnShowPOSManager.ButtonClick += new EventHandler(this.btnShowPanel);
            this.ibtnShowPOSManager.KeyDown += new KeyEventHandler(this.frmConfig2_KeyDown);

            this.ibtnShowDevice.BackColor = Color.FromArgb(81, 145, 207);
            this.ibtnShowDevice.ButtonDisableImage = null;
            this.ibtnShowDevice.ButtonImage = Resources.settings2_32x32;
            this.ibtnShowDevice.ButtonText = "Zariadenia";
            this.ibtnShowDevice.ContextMenuStrip = this.cmnuDevice;
            this.ibtnShowDevice.Location = new Point(134, 12);
            this.ibtnShowDevice.Margin = new Padding(4);
            this.ibtnShowDevice.Name = "ibtnShowDevice";
            this.ibtnShowDevice.Size = new Size(114, 36);
            this.ibtnShowDevice.TabIndex = 34;
            this.tt.SetToolTip(this.ibtnShowDevice, "Nastavenie zariadenia");
            this.ibtnShowDevice.ToolTip = "Nastavenie zariadenia";
            this.ibtnShowDevice.ButtonClick += new EventHandler(this.btnShowPanel);
            this.ibtnShowDevice.KeyDown += new KeyEventHandler(this.frmConfig2_KeyDown);

            this.cmnuDevice.ImageScalingSize = new Size(19, 19);
            this.cmnuDevice.Items.AddRange(new ToolStripItem[] {
                this.mnuAddDevice,
                this.mnuDeleteDevice});
            this.cmnuDevice.Name = "cmnuDevice";
            this.cmnuDevice.Size = new Size(176, 48);

            this.mnuAddDevice.Name = "mnuAddDevice";
            this.mnuAddDevice.Size = new Size(175, 22);
            this.mnuAddDevice.Text = "Pridať zariadenie";
            this.mnuAddDevice.Click += new EventHandler(this.mnuAddDevice_Click);

            this.mnuDeleteDevice.Name = "mnuDeleteDevice";
            this.mnuDeleteDevice.Size = new Size(175, 22);
            this.mnuDeleteDevice.Text = "Odobrať zariadenie";
            this.mnuDeleteDevice.Click += new EventHandler(this.mnuDeleteDevice_Click);

            this.label8.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.label8.AutoSize = true;
            this.label8.Font = new Font("Microsoft Sans Serif", 8.830189F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.label8.ForeColor = Color.Red;
            this.label8.Location = new Point(608, 6);
            this.label8.Name = "label8";
            this.label8.Size = new Size(61, 15);
            this.label8.TabIndex = 14;
            this.label8.Text = "Zastavený";
            this.label8.TextAlign = ContentAlignment.MiddleLeft;
            this.tt.SetToolTip(this.label8, "Keď ste v natavení, server nevybavyje požiadavky klientov.");

            this.rbtnFileServer.AutoSize = true;
            this.rbtnFileServer.ForeColor = SystemColors.ControlText;
            this.rbtnFileServer.Location = new Point(310, 6);
            this.rbtnFileServer.Name = "rbtnFileServer";
            this.rbtnFileServer.Padding = new Padding(4, 0, 0, 0);
            this.rbtnFileServer.Size = new Size(79, 17);
            this.rbtnFileServer.TabIndex = 1;
            this.rbtnFileServer.Text = "File Server";
            this.tt.SetToolTip(this.rbtnFileServer, "Aplikácia bude sledovať obsah precovného adresára (zdieleného alebo lokálneho) do ktorého nadradená aplikácia ukladá účtenky (súbory).");
            this.rbtnFileServer.UseVisualStyleBackColor = true;
            this.rbtnFileServer.CheckedChanged += new EventHandler(this.ServerTypeChanged);
            this.rbtnFileServer.KeyDown += new KeyEventHandler(this.frmConfig2_KeyDown);

            this.rbtnTCPIP.AutoSize = true;
            this.rbtnTCPIP.ForeColor = SystemColors.ControlText;
            this.rbtnTCPIP.Location = new Point(202, 6);
            this.rbtnTCPIP.Name = "rbtnTCPIP";
            this.rbtnTCPIP.Padding = new Padding(4, 0, 0, 0);
            this.rbtnTCPIP.Size = new Size(99, 17);
            this.rbtnTCPIP.TabIndex = 0;
            this.rbtnTCPIP.Text = "TCP/IP Server";
            this.tt.SetToolTip(this.rbtnTCPIP, "Aplikácia vytvorý TCP/IP server, na ktorý sa ostatný klienti napoja a budú s ním komunikovať cez TCP/IP protokol.");
            this.rbtnTCPIP.UseVisualStyleBackColor = true;
            this.rbtnTCPIP.CheckedChanged += new EventHandler(this.ServerTypeChanged);
            this.rbtnTCPIP.KeyDown += new KeyEventHandler(this.frmConfig2_KeyDown);

            this.btnUserPassword.ForeColor = SystemColors.ControlText;
            this.btnUserPassword.Location = new Point(144, 267);
            this.btnUserPassword.Name = "btnUserPassword";
            this.btnUserPassword.Size = new Size(62, 21);
            this.btnUserPassword.TabIndex = 13;
            this.btnUserPassword.Text = "Zmeniť";
            this.tt.SetToolTip(this.btnUserPassword, resources.GetString("btnUserPassword.ToolTip"));
            this.btnUserPassword.Click += new EventHandler(this.btnChangeUserPass_Click);
            this.btnUserPassword.KeyDown += new KeyEventHandler(this.frmConfig2_KeyDown);

            this.btnChangePass.ForeColor = SystemColors.ControlText;
            this.btnChangePass.Location = new Point(144, 244);
            this.btnChangePass.Name = "btnChangePass";
            this.btnChangePass.Size = new Size(62, 21);
            this.btnChangePass.TabIndex = 12;
            this.btnChangePass.Text = "Zmeniť";
            this.tt.SetToolTip(this.btnChangePass, "Heslo administrátora slúži pre vstup do nastavení.");
            this.btnChangePass.Click += new EventHandler(this.btnChangePass_Click);
            this.btnChangePass.KeyDown += new KeyEventHandler(this.frmConfig2_KeyDown);

            this.label13.ForeColor = SystemColors.ControlText;
            this.label13.Location = new Point(6, 248);
            this.label13.Name = "label13";
            this.label13.Size = new Size(196, 20);
            this.label13.TabIndex = 16;
            this.label13.Text = "Zmeniť heslo administrátora";
            this.tt.SetToolTip(this.label13, "Heslo administrátora slúži pre vstup do nastavení.");

            this.label10.ForeColor = SystemColors.ControlText;
            this.label10.Location = new Point(5, 271);
            this.label10.Name = "label10";
            this.label10.Size = new Size(196, 18);
            this.label10.TabIndex = 15;
            this.label10.Text = "Zmeniť heslo pokladníka";
            this.tt.SetToolTip(this.label10, resources.GetString("label10.ToolTip"));

            this.chkAllowChangeAppFolderPath.ForeColor = SystemColors.ControlText;
            this.chkAllowChangeAppFolderPath.Location = new Point(64, 273);
            this.chkAllowChangeAppFolderPath.Name = "chkAllowChangeAppFolderPath";
            this.chkAllowChangeAppFolderPath.Size = new Size(355, 17);
            this.chkAllowChangeAppFolderPath.TabIndex = 10;
            this.chkAllowChangeAppFolderPath.Text = "Povoliť ručnú zmenu adresára dát";
            this.tt.SetToolTip(this.chkAllowChangeAppFolderPath, "Ak nie je zaškrtnuté, aplikácia sa sama volí cestu adresára dát");
            this.chkAllowChangeAppFolderPath.Visible = false;
            this.chkAllowChangeAppFolderPath.CheckedChanged += new EventHandler(this.chkAllowChangeAppFolderPath_CheckedChanged);
            this.chkAllowChangeAppFolderPath.KeyDown += new KeyEventHandler(this.frmConfig2_KeyDown);

            this.txtConfigFileFullName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtConfigFileFullName.Location = new Point(136, 223);
            this.txtConfigFileFullName.Name = "txtConfigFileFullName";
            this.txtConfigFileFullName.ReadOnly = true;
            this.txtConfigFileFullName.Size = new Size(521, 20);
            this.txtConfigFileFullName.TabIndex = 8;
            this.tt.SetToolTip(this.txtConfigFileFullName, resources.GetString("txtConfigFileFullName.ToolTip"));
            this.txtConfigFileFullName.KeyDown += new KeyEventHandler(this.frmConfig2_KeyDown);

            this.chkAllowUserTestSale.ForeColor = SystemColors.ControlText;
            this.chkAllowUserTestSale.Location = new Point(9, 168);
            this.chkAllowUserTestSale.Name = "chkAllowUserTestSale";
            this.chkAllowUserTestSale.Size = new Size(530, 19);
            this.chkAllowUserTestSale.TabIndex = 6;
            this.chkAllowUserTestSale.Text = "Povoliť jednoduchý test predaja";
            this.tt.SetToolTip(this.chkAllowUserTestSale, "Užívateľ bude môcť otvoriť okno jednoduchého predaja (pozor, musí zadať heslo pokladníka), \r\nv ktorom môže overiť, že zariadenie pracuje správne.");
            this.chkAllowUserTestSale.KeyDown += new KeyEventHandler(this.frmConfig2_KeyDown);

            this.chkAutomaticPortControl.ForeColor = SystemColors.ControlText;
            this.chkAutomaticPortControl.Location = new Point(9, 149);
            this.chkAutomaticPortControl.Name = "chkAutomaticPortControl";
            this.chkAutomaticPortControl.Size = new Size(530, 19);
            this.chkAutomaticPortControl.TabIndex = 6;
            this.chkAutomaticPortControl.Text = "Automatická kontrola portov";
            this.tt.SetToolTip(this.chkAutomaticPortControl, resources.GetString("chkAutomaticPortControl.ToolTip"));
            this.chkAutomaticPortControl.KeyDown += new KeyEventHandler(this.frmConfig2_KeyDown);

            this.chkAllowUserFunctions.ForeColor = SystemColors.ControlText;
            this.chkAllowUserFunctions.Location = new Point(9, 111);
            this.chkAllowUserFunctions.Name = "chkAllowUserFunctions";
            this.chkAllowUserFunctions.Size = new Size(530, 19);
            this.chkAllowUserFunctions.TabIndex = 4;
            this.chkAllowUserFunctions.Text = "Povoliť užívateľské funkcie zariadenia cez menu (kópia dokladu, otvor zásuvku a pod.)";
            this.tt.SetToolTip(this.chkAllowUserFunctions, "Povolí robiť cez menu funkcie, ktoré sú aj v lorviTo Predajcovi. Sú to: otvor zásuvku, kópia posledného dokladu,\r\npriebežná uzávierka, kópia poslednej dennej uzávierky a pod. ");
            this.chkAllowUserFunctions.KeyDown += new KeyEventHandler(this.frmConfig2_KeyDown);

            this.button1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.button1.ForeColor = SystemColors.ControlText;
            this.button1.Location = new Point(658, 223);
            this.button1.Name = "button1";
            this.button1.Size = new Size(25, 20);
            this.button1.TabIndex = 9;
            this.button1.Text = "O";
            this.tt.SetToolTip(this.button1, "Otvoriť adresár pre dáta aplikácie");
            this.button1.Click += new EventHandler(this.button1_Click);
            this.button1.KeyDown += new KeyEventHandler(this.frmConfig2_KeyDown);

            this.lblConfigFileFullName.ForeColor = SystemColors.ControlText;
            this.lblConfigFileFullName.Location = new Point(5, 226);
            this.lblConfigFileFullName.Name = "lblConfigFileFullName";
            this.lblConfigFileFullName.Size = new Size(220, 17);
            this.lblConfigFileFullName.TabIndex = 7;
            this.lblConfigFileFullName.Text = "Nastavenia aplikácie";
            this.tt.SetToolTip(this.lblConfigFileFullName, resources.GetString("lblConfigFileFullName.ToolTip"));

            this.chkAllowReports.ForeColor = SystemColors.ControlText;
            this.chkAllowReports.Location = new Point(9, 92);
            this.chkAllowReports.Name = "chkAllowReports";
            this.chkAllowReports.Size = new Size(530, 19);
            this.chkAllowReports.TabIndex = 3;
            this.chkAllowReports.Text = "Povoliť tlač ostrej uzávierky cez menu aplikácie";
            this.tt.SetToolTip(this.chkAllowReports, "Zákazník bude môcť spraviť cez menu aplikácie ostrú dennú uzávierku.");
            this.chkAllowReports.KeyDown += new KeyEventHandler(this.frmConfig2_KeyDown);

            this.chkAllowNegativeItem.ForeColor = SystemColors.ControlText;
            this.chkAllowNegativeItem.Location = new Point(55, 297);
            this.chkAllowNegativeItem.Name = "chkAllowNegativeItem";
            this.chkAllowNegativeItem.Size = new Size(408, 17);
            this.chkAllowNegativeItem.TabIndex = 11;
            this.chkAllowNegativeItem.Text = "Záporné položky na kladnej účtenke neposielať ako storno.";
            this.tt.SetToolTip(this.chkAllowNegativeItem, resources.GetString("chkAllowNegativeItem.ToolTip"));
            this.chkAllowNegativeItem.Visible = false;
            this.chkAllowNegativeItem.KeyDown += new KeyEventHandler(this.frmConfig2_KeyDown);

            this.label15.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.label15.AutoSize = true;
            this.label15.Font = new Font("Microsoft Sans Serif", 8.830189F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.label15.ForeColor = SystemColors.ControlText;
            this.label15.Location = new Point(521, 6);
            this.label15.Name = "label15";
            this.label15.Size = new Size(76, 15);
            this.label15.TabIndex = 14;
            this.label15.Text = "Stav servera:";
            this.label15.TextAlign = ContentAlignment.MiddleLeft;
            this.tt.SetToolTip(this.label15, "Keď ste v natavení, server nevybavyje požiadavky klientov.");

            this.btnUserPasswordEmbedded.ForeColor = SystemColors.ControlText;
            this.btnUserPasswordEmbedded.Location = new Point(154, 242);
            this.btnUserPasswordEmbedded.Name = "btnUserPasswordEmbedded";
            this.btnUserPasswordEmbedded.Size = new Size(62, 21);
            this.btnUserPasswordEmbedded.TabIndex = 9;
            this.btnUserPasswordEmbedded.Text = "Zmeniť";
            this.tt.SetToolTip(this.btnUserPasswordEmbedded, resources.GetString("btnUserPasswordEmbedded.ToolTip"));
            this.btnUserPasswordEmbedded.Click += new EventHandler(this.btnChangeUserPass_Click);
            this.btnUserPasswordEmbedded.KeyDown += new KeyEventHandler(this.frmConfig2_KeyDown);

            this.label14.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.label14.ForeColor = SystemColors.ControlText;
            this.label14.Location = new Point(4, 244);
            this.label14.Name = "label14";
            this.label14.Size = new Size(282, 28);
            this.label14.TabIndex = 10;
            this.label14.Text = "Zmeniť heslo pokladníka";
            this.tt.SetToolTip(this.label14, resources.GetString("label14.ToolTip"));

            this.chkAllowAppDataPathChangeEmbedded.ForeColor = SystemColors.ControlText;
            this.chkAllowAppDataPathChangeEmbedded.Location = new Point(50, 339);
            this.chkAllowAppDataPathChangeEmbedded.Name = "chkAllowAppDataPathChangeEmbedded";
            this.chkAllowAppDataPathChangeEmbedded.Size = new Size(355, 16);
            this.chkAllowAppDataPathChangeEmbedded.TabIndex = 8;
            this.chkAllowAppDataPathChangeEmbedded.Text = "Povoliť ručnú zmenu adresára dát";
            this.tt.SetToolTip(this.chkAllowAppDataPathChangeEmbedded, "Ak nie je zaškrtnuté, aplikácia sa sama volí cestu adresára dát");
            this.chkAllowAppDataPathChangeEmbedded.Visible = false;
            this.chkAllowAppDataPathChangeEmbedded.CheckedChanged += new EventHandler(this.chkAllowAppDataPathChangeEmbedded_CheckedChanged);
            this.chkAllowAppDataPathChangeEmbedded.KeyDown += new KeyEventHandler(this.frmConfig2_KeyDown);

            this.txtAppData2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtAppData2.Location = new Point(154, 213);
            this.txtAppData2.Name = "txtAppData2";
            this.txtAppData2.ReadOnly = true;
            this.txtAppData2.Size = new Size(498, 20);
            this.txtAppData2.TabIndex = 6;
            this.tt.SetToolTip(this.txtAppData2, resources.GetString("txtAppData2.ToolTip"));
            this.txtAppData2.KeyDown += new KeyEventHandler(this.frmConfig2_KeyDown);

            this.chkAutomaticPortControlEmbedded.ForeColor = SystemColors.ControlText;
            this.chkAutomaticPortControlEmbedded.Location = new Point(8, 136);
            this.chkAutomaticPortControlEmbedded.Name = "chkAutomaticPortControlEmbedded";
            this.chkAutomaticPortControlEmbedded.Size = new Size(322, 20);
            this.chkAutomaticPortControlEmbedded.TabIndex = 4;
            this.chkAutomaticPortControlEmbedded.Text = "Automatická kontrola portov";
            this.tt.SetToolTip(this.chkAutomaticPortControlEmbedded, resources.GetString("chkAutomaticPortControlEmbedded.ToolTip"));
            this.chkAutomaticPortControlEmbedded.KeyDown += new KeyEventHandler(this.frmConfig2_KeyDown);

            this.button4.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.button4.ForeColor = SystemColors.ControlText;
            this.button4.Location = new Point(658, 213);
            this.button4.Name = "button4";
            this.button4.Size = new Size(24, 20);
            this.button4.TabIndex = 7;
            this.button4.Text = "O";
            this.tt.SetToolTip(this.button4, "Otvoriť adresár pre dáta aplikácie");
            this.button4.Click += new EventHandler(this.button1_Click);
            this.button4.KeyDown += new KeyEventHandler(this.frmConfig2_KeyDown);

            this.lblAppData2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblAppData2.ForeColor = SystemColors.ControlText;
            this.lblAppData2.Location = new Point(4, 217);
            this.lblAppData2.Name = "lblAppData2";
            this.lblAppData2.Size = new Size(609, 28);
            this.lblAppData2.TabIndex = 5;
            this.lblAppData2.Text = "Adresár dát aplikácie";
            this.tt.SetToolTip(this.lblAppData2, resources.GetString("lblAppData2.ToolTip"));

            this.chkAllowsFunctionsEmbedded.ForeColor = SystemColors.ControlText;
            this.chkAllowsFunctionsEmbedded.Location = new Point(8, 116);
            this.chkAllowsFunctionsEmbedded.Name = "chkAllowsFunctionsEmbedded";
            this.chkAllowsFunctionsEmbedded.Size = new Size(543, 20);
            this.chkAllowsFunctionsEmbedded.TabIndex = 3;
            this.chkAllowsFunctionsEmbedded.Text = "Povoliť užívateľské funkcie zariadenia cez menu (kópia dokladu, otvor zásuvku a pod.)";
            this.tt.SetToolTip(this.chkAllowsFunctionsEmbedded, "Povolí robiť cez menu funkcie, ktoré sú aj v lorviTo Predajcovi. Sú to: otvor zásuvku, kópia posledného dokladu,\r\npriebežná uzávierka, kópia poslednej dennej uzávierky a pod. ");
            this.chkAllowsFunctionsEmbedded.KeyDown += new KeyEventHandler(this.frmConfig2_KeyDown);

            this.chkEmbeddedAllowReports.ForeColor = SystemColors.ControlText;
            this.chkEmbeddedAllowReports.Location = new Point(8, 96);
            this.chkEmbeddedAllowReports.Name = "chkEmbeddedAllowReports";
            this.chkEmbeddedAllowReports.Size = new Size(397, 20);
            this.chkEmbeddedAllowReports.TabIndex = 2;
            this.chkEmbeddedAllowReports.Text = "Povoliť tlač ostrej uzávierky cez menu aplikácie";
            this.tt.SetToolTip(this.chkEmbeddedAllowReports, "Zákazník bude môcť spraviť cez menu aplikácie ostrú dennú uzávierku.");
            this.chkEmbeddedAllowReports.KeyDown += new KeyEventHandler(this.frmConfig2_KeyDown);

            this.chkKeepSerialPortOpen.ForeColor = SystemColors.ControlText;
            this.chkKeepSerialPortOpen.Location = new Point(8, 156);
            this.chkKeepSerialPortOpen.Name = "chkKeepSerialPortOpen";
            this.chkKeepSerialPortOpen.Size = new Size(322, 20);
            this.chkKeepSerialPortOpen.TabIndex = 11;
            this.chkKeepSerialPortOpen.Text = "Počas spustenia nechaj sériový port otvorený";
            this.tt.SetToolTip(this.chkKeepSerialPortOpen, resources.GetString("chkKeepSerialPortOpen.ToolTip"));

            this.button2.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.button2.ForeColor = SystemColors.ControlText;
            this.button2.Location = new Point(658, 185);
            this.button2.Name = "button2";
            this.button2.Size = new Size(25, 20);
            this.button2.TabIndex = 20;
            this.button2.Text = "O";
            this.tt.SetToolTip(this.button2, "Otvoriť adrasár pre podrobný výpis");
            this.button2.Click += new EventHandler(this.button2_Click);

            this.button3.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.button3.ForeColor = SystemColors.ControlText;
            this.button3.Location = new Point(658, 175);
            this.button3.Name = "button3";
            this.button3.Size = new Size(24, 20);
            this.button3.TabIndex = 21;
            this.button3.Text = "O";
            this.tt.SetToolTip(this.button3, "Otvoriť adrasár pre podrobný výpis");
            this.button3.Click += new EventHandler(this.button2_Click);

            this.chkOpenDrawerBeforeSaleEmbedded.ForeColor = SystemColors.ControlText;
            this.chkOpenDrawerBeforeSaleEmbedded.Location = new Point(8, 78);
            this.chkOpenDrawerBeforeSaleEmbedded.Name = "chkOpenDrawerBeforeSaleEmbedded";
            this.chkOpenDrawerBeforeSaleEmbedded.Size = new Size(530, 19);
            this.chkOpenDrawerBeforeSaleEmbedded.TabIndex = 23;
            this.chkOpenDrawerBeforeSaleEmbedded.Text = "Otvoriť pokladničnú zásuvku pred predajom";
            this.tt.SetToolTip(this.chkOpenDrawerBeforeSaleEmbedded, "Automaticky otvoriť pokladničnú zásuvku pred predajom.");

            this.chkOpenDrawerBeforeSale.ForeColor = SystemColors.ControlText;
            this.chkOpenDrawerBeforeSale.Location = new Point(9, 74);
            this.chkOpenDrawerBeforeSale.Name = "chkOpenDrawerBeforeSale";
            this.chkOpenDrawerBeforeSale.Size = new Size(530, 19);
            this.chkOpenDrawerBeforeSale.TabIndex = 24;
            this.chkOpenDrawerBeforeSale.Text = "Otvoriť pokladničnú zásuvku pred predajom";
            this.tt.SetToolTip(this.chkOpenDrawerBeforeSale, "Automaticky otvoriť pokladničnú zásuvku pred predajom.");

            this.chkServerLogBills.ForeColor = SystemColors.ControlText;
            this.chkServerLogBills.Location = new Point(33, 204);
            this.chkServerLogBills.Name = "chkServerLogBills";
            this.chkServerLogBills.Size = new Size(195, 19);
            this.chkServerLogBills.TabIndex = 25;
            this.chkServerLogBills.Text = "Odkladať predávané účtenky";
            this.tt.SetToolTip(this.chkServerLogBills, "Do dočasných dát užívateľov sa budú odkladať všetky účtenky, ktoré aplikácia dostane na odoslanie do zaraidenia.");

            this.chkServerLogAll.ForeColor = SystemColors.ControlText;
            this.chkServerLogAll.Location = new Point(224, 204);
            this.chkServerLogAll.Name = "chkServerLogAll";
            this.chkServerLogAll.Size = new Size(195, 19);
            this.chkServerLogAll.TabIndex = 25;
            this.chkServerLogAll.Text = "Odkladať všetku komunikáciu";
            this.tt.SetToolTip(this.chkServerLogAll, "Do dočasných dát užívateľov sa budú odkladať všetky komunikačné príkazy, ktoré aplikácia dostane na odoslanie do zaraidenia.");

            this.chkEmbeddedLogAll.ForeColor = SystemColors.ControlText;
            this.chkEmbeddedLogAll.Location = new Point(224, 193);
            this.chkEmbeddedLogAll.Name = "chkEmbeddedLogAll";
            this.chkEmbeddedLogAll.Size = new Size(195, 19);
            this.chkEmbeddedLogAll.TabIndex = 27;
            this.chkEmbeddedLogAll.Text = "Odkladať všetku komunikáciu";
            this.tt.SetToolTip(this.chkEmbeddedLogAll, "Do dočasných dát užívateľov sa budú odkladať všetky komunikačné príkazy, ktoré aplikácia dostane na odoslanie do zaraidenia.");

            this.chkEmbeddedLogBills.ForeColor = SystemColors.ControlText;
            this.chkEmbeddedLogBills.Location = new Point(33, 193);
            this.chkEmbeddedLogBills.Name = "chkEmbeddedLogBills";
            this.chkEmbeddedLogBills.Size = new Size(195, 19);
            this.chkEmbeddedLogBills.TabIndex = 26;
            this.chkEmbeddedLogBills.Text = "Odkladať predávané účtenky";
            this.tt.SetToolTip(this.chkEmbeddedLogBills, "Do dočasných dát užívateľov sa budú odkladať všetky účtenky, ktoré aplikácia dostane na odoslanie do zaraidenia.");

            this.rbtnCloudServer.AutoSize = true;
            this.rbtnCloudServer.ForeColor = SystemColors.ControlText;
            this.rbtnCloudServer.Location = new Point(102, 6);
            this.rbtnCloudServer.Name = "rbtnCloudServer";
            this.rbtnCloudServer.Padding = new Padding(4, 0, 0, 0);
            this.rbtnCloudServer.Size = new Size(90, 17);
            this.rbtnCloudServer.TabIndex = 15;
            this.rbtnCloudServer.Text = "Cloud Server";
            this.tt.SetToolTip(this.rbtnCloudServer, "Server bude dostupný cez cloud, čiže odkiaľkoľvek z internetu.");
            this.rbtnCloudServer.UseVisualStyleBackColor = true;
            this.rbtnCloudServer.CheckedChanged += new EventHandler(this.ServerTypeChanged);
            this.rbtnCloudServer.KeyDown += new KeyEventHandler(this.frmConfig2_KeyDown);

            this.chkKeepSerialPortOpen2.ForeColor = SystemColors.ControlText;
            this.chkKeepSerialPortOpen2.Location = new Point(9, 130);
            this.chkKeepSerialPortOpen2.Name = "chkKeepSerialPortOpen2";
            this.chkKeepSerialPortOpen2.Size = new Size(322, 20);
            this.chkKeepSerialPortOpen2.TabIndex = 26;
            this.chkKeepSerialPortOpen2.Text = "Počas spustenia nechaj sériový port otvorený";
            this.tt.SetToolTip(this.chkKeepSerialPortOpen2, resources.GetString("chkKeepSerialPortOpen2.ToolTip"));

            this.txtPomAccessToken.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtPomAccessToken.Location = new Point(107, 41);
            this.txtPomAccessToken.Name = "txtPomAccessToken";
            this.txtPomAccessToken.Size = new Size(489, 20);
            this.txtPomAccessToken.TabIndex = 26;
            this.tt.SetToolTip(this.txtPomAccessToken, "Prihlasovací kľúč do služby lorviTo Cloud");

            this.txtPomURL.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtPomURL.Location = new Point(107, 17);
            this.txtPomURL.Name = "txtPomURL";
            this.txtPomURL.Size = new Size(489, 20);
            this.txtPomURL.TabIndex = 22;
            this.tt.SetToolTip(this.txtPomURL, "Registračný kľúč, ktorým je POS Manažér server zaregistrovaný v službe lorviTo Cloud. Tento registračný kľúč je potrebné nastaviť v nastavení zariadenia lorviTo Predajcu.");

            this.lblPomKod.ForeColor = SystemColors.ControlText;
            this.lblPomKod.Location = new Point(4, 43);
            this.lblPomKod.Name = "lblPomKod";
            this.lblPomKod.Size = new Size(224, 23);
            this.lblPomKod.TabIndex = 27;
            this.lblPomKod.Text = "Kód spojenia";
            this.tt.SetToolTip(this.lblPomKod, "Kód spojenia do služby lorviTo Cloud");

            this.lblPomURL.ForeColor = SystemColors.ControlText;
            this.lblPomURL.Location = new Point(4, 19);
            this.lblPomURL.Name = "lblPomURL";
            this.lblPomURL.Size = new Size(224, 22);
            this.lblPomURL.TabIndex = 23;
            this.lblPomURL.Text = "POS Mobile URL";
            this.tt.SetToolTip(this.lblPomURL, "Registračný kľúč, ktorým je POS Manažér server zaregistrovaný v službe lorviTo Cloud. Tento registračný kľúč je potrebné nastaviť v nastavení zariadenia lorviTo Predajcu.");

            this.btnTestPomServer.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnTestPomServer.ForeColor = SystemColors.ControlText;
            this.btnTestPomServer.Location = new Point(602, 38);
            this.btnTestPomServer.Name = "btnTestPomServer";
            this.btnTestPomServer.Size = new Size(81, 24);
            this.btnTestPomServer.TabIndex = 29;
            this.btnTestPomServer.Text = "Test sp.";
            this.tt.SetToolTip(this.btnTestPomServer, "Test spojenia na službu lorviTo Cloud.");
            this.btnTestPomServer.Visible = false;
            this.btnTestPomServer.Click += new EventHandler(this.btnTestPomServer_Click);

            this.rbtnPomServer.AutoSize = true;
            this.rbtnPomServer.ForeColor = SystemColors.ControlText;
            this.rbtnPomServer.Location = new Point(8, 6);
            this.rbtnPomServer.Name = "rbtnPomServer";
            this.rbtnPomServer.Padding = new Padding(4, 0, 0, 0);
            this.rbtnPomServer.Size = new Size(85, 17);
            this.rbtnPomServer.TabIndex = 41;
            this.rbtnPomServer.Text = "POS Mobile";
            this.tt.SetToolTip(this.rbtnPomServer, "Server bude dostupný pre POS Mobile");
            this.rbtnPomServer.UseVisualStyleBackColor = true;

            this.nudPOSPort.Location = new Point(63, 23);
            this.nudPOSPort.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
            this.nudPOSPort.Name = "nudPOSPort";
            this.nudPOSPort.Size = new Size(59, 20);
            this.nudPOSPort.TabIndex = 5;
            this.tt.SetToolTip(this.nudPOSPort, "Komunikačný port, na ktorom je spustený lorviTo POS Manažér Server");
            this.nudPOSPort.Value = new decimal(new int[] { 21209, 0, 0, 0 });

            this.txtPOSServerIP.Location = new Point(113, 48);
            this.txtPOSServerIP.Name = "txtPOSServerIP";
            this.txtPOSServerIP.Size = new Size(121, 20);
            this.txtPOSServerIP.TabIndex = 2;
            this.txtPOSServerIP.Text = "localhost";
            this.tt.SetToolTip(this.txtPOSServerIP, "IP (alebo názov) počítača, na ktorom je spustený lorviTo POS Manažér Server");
            this.txtPOSServerIP.Visible = false;

            this.label5.ForeColor = SystemColors.ControlText;
            this.label5.Location = new Point(4, 51);
            this.label5.Name = "label5";
            this.label5.Size = new Size(224, 23);
            this.label5.TabIndex = 4;
            this.label5.Text = "IP / názov servera";
            this.tt.SetToolTip(this.label5, "IP (alebo názov) počítača, na ktorom je spustený lorviTo POS Manažér Server");
            this.label5.Visible = false;

            this.label9.ForeColor = SystemColors.ControlText;
            this.label9.Location = new Point(4, 25);
            this.label9.Name = "label9";
            this.label9.Size = new Size(224, 23);
            this.label9.TabIndex = 4;
            this.label9.Text = "TCP port";
            this.tt.SetToolTip(this.label9, "TCP port, na ktorom je spustený lorviTo POS Manažér Server");

            this.rbtnFileWatcher.AutoSize = true;
            this.rbtnFileWatcher.Checked = true;
            this.rbtnFileWatcher.ForeColor = SystemColors.ControlText;
            this.rbtnFileWatcher.Location = new Point(4, 87);
            this.rbtnFileWatcher.Name = "rbtnFileWatcher";
            this.rbtnFileWatcher.Size = new Size(323, 17);
            this.rbtnFileWatcher.TabIndex = 9;
            this.rbtnFileWatcher.TabStop = true;
            this.rbtnFileWatcher.Text = "Sledovať pracovný adresár cez operečný systém (odporúča sa)";
            this.tt.SetToolTip(this.rbtnFileWatcher, resources.GetString("rbtnFileWatcher.ToolTip"));
            this.rbtnFileWatcher.UseVisualStyleBackColor = true;

            this.ntxtRepeatTimeout.AllowCutZero = true;
            this.ntxtRepeatTimeout.AllowIncDec = true;
            this.ntxtRepeatTimeout.AllowNegative = false;
            this.ntxtRepeatTimeout.CharDec = '-';
            this.ntxtRepeatTimeout.CharInc = '+';
            this.ntxtRepeatTimeout.Location = new Point(389, 126);
            this.ntxtRepeatTimeout.Name = "ntxtRepeatTimeout";
            this.ntxtRepeatTimeout.NumericPrecision = 8;
            this.ntxtRepeatTimeout.NumericScaleOnFocus = 0;
            this.ntxtRepeatTimeout.NumericScaleOnLostFocus = 0;
            this.ntxtRepeatTimeout.NumericValue = new decimal(new int[] { 1000, 0, 0, 0 });
            this.ntxtRepeatTimeout.SelectOnEntry = true;
            this.ntxtRepeatTimeout.Size = new Size(54, 20);
            this.ntxtRepeatTimeout.StepIncDec = new decimal(new int[] { 1, 0, 0, 0 });
            this.ntxtRepeatTimeout.TabIndex = 15;
            this.ntxtRepeatTimeout.Text = "1\u00A0000";
            this.ntxtRepeatTimeout.TextAlign = HorizontalAlignment.Right;
            this.tt.SetToolTip(this.ntxtRepeatTimeout, resources.GetString("ntxtRepeatTimeout.ToolTip"));
            this.ntxtRepeatTimeout.ZeroIsValid = false;

            this.rbtnIntervalWatcher.AutoSize = true;
            this.rbtnIntervalWatcher.ForeColor = SystemColors.ControlText;
            this.rbtnIntervalWatcher.Location = new Point(4, 105);
            this.rbtnIntervalWatcher.Name = "rbtnIntervalWatcher";
            this.rbtnIntervalWatcher.Size = new Size(280, 17);
            this.rbtnIntervalWatcher.TabIndex = 10;
            this.rbtnIntervalWatcher.Text = "Sledovať pracovný adresár v pravidelných intervaloch";
            this.tt.SetToolTip(this.rbtnIntervalWatcher, "Aplikácia bude v pravidelných intervaloch kontrolovať obsah pracovného adresára.");
            this.rbtnIntervalWatcher.UseVisualStyleBackColor = true;
            this.rbtnIntervalWatcher.CheckedChanged += new EventHandler(this.rbtnIntervalWatcher_CheckedChanged);

            this.label7.ForeColor = SystemColors.ControlText;
            this.label7.Location = new Point(292, 128);
            this.label7.Name = "label7";
            this.label7.Size = new Size(112, 16);
            this.label7.TabIndex = 14;
            this.label7.Text = "Opakovať po (ms)";
            this.tt.SetToolTip(this.label7, resources.GetString("label7.ToolTip"));

            this.ntxtRepeatNo.AllowCutZero = true;
            this.ntxtRepeatNo.AllowIncDec = true;
            this.ntxtRepeatNo.AllowNegative = false;
            this.ntxtRepeatNo.CharDec = '-';
            this.ntxtRepeatNo.CharInc = '+';
            this.ntxtRepeatNo.Location = new Point(224, 126);
            this.ntxtRepeatNo.Name = "ntxtRepeatNo";
            this.ntxtRepeatNo.NumericPrecision = 2;
            this.ntxtRepeatNo.NumericScaleOnFocus = 0;
            this.ntxtRepeatNo.NumericScaleOnLostFocus = 0;
            this.ntxtRepeatNo.NumericValue = new decimal(new int[] { 3, 0, 0, 0 });
            this.ntxtRepeatNo.SelectOnEntry = true;
            this.ntxtRepeatNo.Size = new Size(22, 20);
            this.ntxtRepeatNo.StepIncDec = new decimal(new int[] { 1, 0, 0, 0 });
            this.ntxtRepeatNo.TabIndex = 11;
            this.ntxtRepeatNo.Text = "3";
            this.ntxtRepeatNo.TextAlign = HorizontalAlignment.Right;
            this.tt.SetToolTip(this.ntxtRepeatNo, resources.GetString("ntxtRepeatNo.ToolTip"));
            this.ntxtRepeatNo.ZeroIsValid = true;

            this.label6.ForeColor = SystemColors.ControlText;
            this.label6.Location = new Point(4, 129);
            this.label6.Name = "label6";
            this.label6.Size = new Size(270, 16);
            this.label6.TabIndex = 13;
            this.label6.Text = "Počet opakovaní ak nejde prečítať účtenka";
            this.tt.SetToolTip(this.label6, resources.GetString("label6.ToolTip"));

            this.txtClientKey.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtClientKey.Location = new Point(107, 115);
            this.txtClientKey.Name = "txtClientKey";
            this.txtClientKey.Size = new Size(490, 20);
            this.txtClientKey.TabIndex = 26;
            this.tt.SetToolTip(this.txtClientKey, "Prihlasovací kľúč do služby lorviTo Cloud");
            this.txtClientKey.Visible = false;

            this.nudCloudReconectInterval.Location = new Point(127, 69);
            this.nudCloudReconectInterval.Maximum = new decimal(new int[] { 1115535, 0, 0, 0 });
            this.nudCloudReconectInterval.Name = "nudCloudReconectInterval";
            this.nudCloudReconectInterval.Size = new Size(58, 20);
            this.nudCloudReconectInterval.TabIndex = 25;
            this.tt.SetToolTip(this.nudCloudReconectInterval, "Ako často sa bude snažiť klient pripojiť na server ak spadne spojenie. Odporúčané 10000ms (10s).");
            this.nudCloudReconectInterval.Value = new decimal(new int[] { 10000, 0, 0, 0 });

            this.txtCloudUrl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtCloudUrl.Location = new Point(107, 91);
            this.txtCloudUrl.Name = "txtCloudUrl";
            this.txtCloudUrl.Size = new Size(490, 20);
            this.txtCloudUrl.TabIndex = 22;
            this.tt.SetToolTip(this.txtCloudUrl, "Registračný kľúč, ktorým je POS Manažér server zaregistrovaný v službe lorviTo Cloud. Tento registračný kľúč je potrebné nastaviť v nastavení zariadenia lorviTo Predajcu.");

            this.btnCloudRegistration.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnCloudRegistration.ForeColor = SystemColors.ControlText;
            this.btnCloudRegistration.Location = new Point(603, 16);
            this.btnCloudRegistration.Name = "btnCloudRegistration";
            this.btnCloudRegistration.Size = new Size(81, 24);
            this.btnCloudRegistration.TabIndex = 21;
            this.btnCloudRegistration.Text = "Registrovať";
            this.tt.SetToolTip(this.btnCloudRegistration, "Vytvoriť registráciu v službe lorviTo Cloud.");
            this.btnCloudRegistration.Click += new EventHandler(this.btnCloudRegistration_Click_1);

            this.label2.ForeColor = SystemColors.ControlText;
            this.label2.Location = new Point(4, 19);
            this.label2.Name = "label2";
            this.label2.Size = new Size(97, 18);
            this.label2.TabIndex = 4;
            this.label2.Text = "Kód spojenia";
            this.tt.SetToolTip(this.label2, "Kód spojenia, ktorým je POS Manažér server zaregistrovaný v službe lorviTo Cloud. Tento registračný kľúč je potrebné nastaviť v nastavení zariadenia lorviTo Predajcu.");

            this.lblClientKey.ForeColor = SystemColors.ControlText;
            this.lblClientKey.Location = new Point(4, 117);
            this.lblClientKey.Name = "lblClientKey";
            this.lblClientKey.Size = new Size(224, 23);
            this.lblClientKey.TabIndex = 27;
            this.lblClientKey.Text = "Prihlasovací kľúč";
            this.tt.SetToolTip(this.lblClientKey, "Prihlasovací kľúč do služby lorviTo Cloud");

            this.lblCloudUrl.ForeColor = SystemColors.ControlText;
            this.lblCloudUrl.Location = new Point(4, 93);
            this.lblCloudUrl.Name = "lblCloudUrl";
            this.lblCloudUrl.Size = new Size(224, 22);
            this.lblCloudUrl.TabIndex = 23;
            this.lblCloudUrl.Text = "Cloud URL";
            this.tt.SetToolTip(this.lblCloudUrl, "Registračný kľúč, ktorým je POS Manažér server zaregistrovaný v službe lorviTo Cloud. Tento registračný kľúč je potrebné nastaviť v nastavení zariadenia lorviTo Predajcu.");

            this.lblCloudReconectInterval.ForeColor = SystemColors.ControlText;
            this.lblCloudReconectInterval.Location = new Point(4, 71);
            this.lblCloudReconectInterval.Name = "lblCloudReconectInterval";
            this.lblCloudReconectInterval.Size = new Size(224, 23);
            this.lblCloudReconectInterval.TabIndex = 24;
            this.lblCloudReconectInterval.Text = "Znovupripojenie (ms)";
            this.tt.SetToolTip(this.lblCloudReconectInterval, "Ako často sa bude snažiť klient pripojiť na server ak spadne spojenie. Odporúčané 10000ms (10s).");

            this.btnCloudTestConnection.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnCloudTestConnection.ForeColor = SystemColors.ControlText;
            this.btnCloudTestConnection.Location = new Point(603, 16);
            this.btnCloudTestConnection.Name = "btnCloudTestConnection";
            this.btnCloudTestConnection.Size = new Size(81, 24);
            this.btnCloudTestConnection.TabIndex = 29;
            this.btnCloudTestConnection.Text = "Test sp.";
            this.tt.SetToolTip(this.btnCloudTestConnection, "Test spojenia na službu lorviTo Cloud.");
            this.btnCloudTestConnection.Click += new EventHandler(this.btnCloudTestConnection_Click_1);

            this.txtCloudDestinationGroup.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtCloudDestinationGroup.Location = new Point(107, 18);
            this.txtCloudDestinationGroup.Name = "txtCloudDestinationGroup";
            this.txtCloudDestinationGroup.ReadOnly = true;
            this.txtCloudDestinationGroup.Size = new Size(490, 20);
            this.txtCloudDestinationGroup.TabIndex = 2;
            this.tt.SetToolTip(this.txtCloudDestinationGroup, "Registračný kľúč, ktorým je POS Manažér server zaregistrovaný v službe lorviTo Cloud. Tento registračný kľúč je potrebné nastaviť v nastavení zariadenia lorviTo Predajcu.");

            this.lblConfigTitle.AutoSize = true;
            this.lblConfigTitle.Font = new Font("Microsoft Sans Serif", 7.854546F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.lblConfigTitle.ForeColor = Color.White;
            this.lblConfigTitle.Location = new Point(13, 50);
            this.lblConfigTitle.Name = "lblConfigTitle";
            this.lblConfigTitle.Size = new Size(66, 13);
            this.lblConfigTitle.TabIndex = 6;
            this.lblConfigTitle.Text = "Konfigurácia";

            this.label11.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.label11.BackColor = Color.FromArgb(81, 145, 207);
            this.label11.Font = new Font("Verdana", 9.818182F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.label11.ForeColor = Color.White;
            this.label11.Location = new Point(592, 16);
            this.label11.Name = "label11";
            this.label11.Size = new Size(144, 33);
            this.label11.TabIndex = 5;
            this.label11.Text = "Konfigurácia";
            this.label11.TextAlign = ContentAlignment.TopRight;

            this.lblVersion.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.lblVersion.BackColor = Color.FromArgb(81, 145, 207);
            this.lblVersion.Font = new Font("Arial", 7.854546F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.lblVersion.ForeColor = Color.White;
            this.lblVersion.Location = new Point(569, 598);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new Size(174, 20);
            this.lblVersion.TabIndex = 9;
            this.lblVersion.Text = "v. 1.2.3.0";
            this.lblVersion.TextAlign = ContentAlignment.TopRight;

            this.btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnOk.Location = new Point(487, 623);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(57, 21);
            this.btnOk.TabIndex = 7;
            this.btnOk.Text = "Uložiť";
            this.btnOk.Visible = false;
            this.btnOk.Click += new EventHandler(this.btnOk_Click);
            this.btnOk.KeyDown += new KeyEventHandler(this.frmConfig2_KeyDown);

            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.Location = new Point(548, 623);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(58, 21);
            this.btnCancel.TabIndex = 8;
            this.btnCancel.Text = "Zatvoriť";
            this.btnCancel.Visible = false;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            this.btnCancel.KeyDown += new KeyEventHandler(this.frmConfig2_KeyDown);

            this.label12.Font = new Font("Microsoft Sans Serif", 11.78182F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.label12.ForeColor = Color.White;
            this.label12.Location = new Point(264, 12);
            this.label12.Name = "label12";
            this.label12.Size = new Size(15, 36);
            this.label12.TabIndex = 2;
            this.label12.Text = "|";
            this.label12.TextAlign = ContentAlignment.MiddleLeft;

            this.ibtnQuestion.AutoSize = true;
            this.ibtnQuestion.BackColor = Color.FromArgb(81, 145, 207);
            this.ibtnQuestion.ButtonDisableImage = null;
            this.ibtnQuestion.ButtonImage = Resources.questionmark_32x32;
            this.ibtnQuestion.ButtonText = "";
            this.ibtnQuestion.Location = new Point(363, 12);
            this.ibtnQuestion.Margin = new Padding(4);
            this.ibtnQuestion.Name = "ibtnQuestion";
            this.ibtnQuestion.Size = new Size(44, 36);
            this.ibtnQuestion.TabIndex = 37;
            this.ibtnQuestion.ToolTip = "Pomoc";
            this.ibtnQuestion.ButtonClick += new EventHandler(this.ShowHelp);
            this.ibtnQuestion.KeyDown += new KeyEventHandler(this.frmConfig2_KeyDown);

            this.pnlMainPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.pnlMainPanel.BackColor = Color.White;
            this.pnlMainPanel.Controls.Add(this.pnlPOS);
            this.pnlMainPanel.Controls.Add(this.pnlDevice);
            this.pnlMainPanel.Controls.Add(this.pnlEmbedded);
            this.pnlMainPanel.Location = new Point(12, 68);
            this.pnlMainPanel.Name = "pnlMainPanel";
            this.pnlMainPanel.Size = new Size(734, 529);
            this.pnlMainPanel.TabIndex = 7;

            this.pnlPOS.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.pnlPOS.BackColor = Color.White;
            this.pnlPOS.Controls.Add(this.rbtnPomServer);
            this.pnlPOS.Controls.Add(this.rbtnFileServer);
            this.pnlPOS.Controls.Add(this.rbtnTCPIP);
            this.pnlPOS.Controls.Add(this.rbtnCloudServer);
            this.pnlPOS.Controls.Add(this.label8);
            this.pnlPOS.Controls.Add(this.label15);
            this.pnlPOS.Controls.Add(this.grpAdvancedSettings);
            this.pnlPOS.Controls.Add(this.grpCloudServer);
            this.pnlPOS.Controls.Add(this.grpTCPIPServer);
            this.pnlPOS.Controls.Add(this.grpPomServer);
            this.pnlPOS.Controls.Add(this.grpFileServer);
            this.pnlPOS.Location = new Point(20, 20);
            this.pnlPOS.Name = "pnlPOS";
            this.pnlPOS.Size = new Size(693, 488);
            this.pnlPOS.TabIndex = 0;

            this.grpAdvancedSettings.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.grpAdvancedSettings.Controls.Add(this.chkKeepSerialPortOpen2);
            this.grpAdvancedSettings.Controls.Add(this.chkServerLogAll);
            this.grpAdvancedSettings.Controls.Add(this.chkServerLogBills);
            this.grpAdvancedSettings.Controls.Add(this.chkOpenDrawerBeforeSale);
            this.grpAdvancedSettings.Controls.Add(this.button2);
            this.grpAdvancedSettings.Controls.Add(this.btnUserPassword);
            this.grpAdvancedSettings.Controls.Add(this.btnChangePass);
            this.grpAdvancedSettings.Controls.Add(this.label13);
            this.grpAdvancedSettings.Controls.Add(this.label10);
            this.grpAdvancedSettings.Controls.Add(this.chkAllowChangeAppFolderPath);
            this.grpAdvancedSettings.Controls.Add(this.txtConfigFileFullName);
            this.grpAdvancedSettings.Controls.Add(this.button1);
            this.grpAdvancedSettings.Controls.Add(this.lblConfigFileFullName);
            this.grpAdvancedSettings.Controls.Add(this.chkAllowNegativeItem);
            this.grpAdvancedSettings.Controls.Add(this.chkServerLog);
            this.grpAdvancedSettings.Controls.Add(this.chkAllowUserTestSale);
            this.grpAdvancedSettings.Controls.Add(this.chkAutomaticPortControl);
            this.grpAdvancedSettings.Controls.Add(this.chkAllowUserFunctions);
            this.grpAdvancedSettings.Controls.Add(this.chkNotifyIcon);
            this.grpAdvancedSettings.Controls.Add(this.chkBillType);
            this.grpAdvancedSettings.Controls.Add(this.chkAllowReports);
            this.grpAdvancedSettings.Controls.Add(this.chkPrintCopyLastBillAuto);
            this.grpAdvancedSettings.Controls.Add(this.chkBalloonActive);
            this.grpAdvancedSettings.ForeColor = SystemColors.ControlText;
            this.grpAdvancedSettings.Location = new Point(0, 160);
            this.grpAdvancedSettings.MinimumSize = new Size(438, 177);
            this.grpAdvancedSettings.Name = "grpAdvancedSettings";
            this.grpAdvancedSettings.Size = new Size(688, 328);
            this.grpAdvancedSettings.TabIndex = 4;
            this.grpAdvancedSettings.TabStop = false;
            this.grpAdvancedSettings.Text = "Ďalšie nastavenia";

            this.chkServerLog.ForeColor = SystemColors.ControlText;
            this.chkServerLog.Location = new Point(10, 187);
            this.chkServerLog.Name = "chkServerLog";
            this.chkServerLog.Size = new Size(530, 19);
            this.chkServerLog.TabIndex = 17;
            this.chkServerLog.Text = "Zapisovať podrobný výpis komunikácie do dočasných dát užívateľa";
            this.chkServerLog.CheckedChanged += new EventHandler(this.chkServerLog_CheckedChanged);

            this.chkNotifyIcon.ForeColor = SystemColors.ControlText;
            this.chkNotifyIcon.Location = new Point(9, 36);
            this.chkNotifyIcon.Name = "chkNotifyIcon";
            this.chkNotifyIcon.Size = new Size(530, 19);
            this.chkNotifyIcon.TabIndex = 1;
            this.chkNotifyIcon.Text = "Zobraziť notifikačnú ikonku (ikonka veľa hodín)";
            this.chkNotifyIcon.KeyDown += new KeyEventHandler(this.frmConfig2_KeyDown);

            this.chkBillType.ForeColor = SystemColors.ControlText;
            this.chkBillType.Location = new Point(9, 130);
            this.chkBillType.Name = "chkBillType";
            this.chkBillType.Size = new Size(530, 19);
            this.chkBillType.TabIndex = 5;
            this.chkBillType.Text = "Špecialny typ účtenky iného formátu (pre externý SW)";
            this.chkBillType.Visible = false;
            this.chkBillType.KeyDown += new KeyEventHandler(this.frmConfig2_KeyDown);

            this.chkPrintCopyLastBillAuto.ForeColor = SystemColors.ControlText;
            this.chkPrintCopyLastBillAuto.Location = new Point(9, 55);
            this.chkPrintCopyLastBillAuto.Name = "chkPrintCopyLastBillAuto";
            this.chkPrintCopyLastBillAuto.Size = new Size(530, 19);
            this.chkPrintCopyLastBillAuto.TabIndex = 2;
            this.chkPrintCopyLastBillAuto.Text = "Tlačiť kópiu posledného bloku automaticky po predaji";
            this.chkPrintCopyLastBillAuto.KeyDown += new KeyEventHandler(this.frmConfig2_KeyDown);

            this.chkBalloonActive.ForeColor = SystemColors.ControlText;
            this.chkBalloonActive.Location = new Point(9, 17);
            this.chkBalloonActive.Name = "chkBalloonActive";
            this.chkBalloonActive.Size = new Size(530, 19);
            this.chkBalloonActive.TabIndex = 0;
            this.chkBalloonActive.Text = "Zapnúť notifikáciu (balónové správy)";
            this.chkBalloonActive.KeyDown += new KeyEventHandler(this.frmConfig2_KeyDown);

            this.grpCloudServer.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.grpCloudServer.Controls.Add(this.txtClientKey);
            this.grpCloudServer.Controls.Add(this.nudCloudReconectInterval);
            this.grpCloudServer.Controls.Add(this.txtCloudUrl);
            this.grpCloudServer.Controls.Add(this.label2);
            this.grpCloudServer.Controls.Add(this.lblClientKey);
            this.grpCloudServer.Controls.Add(this.lblCloudUrl);
            this.grpCloudServer.Controls.Add(this.lblCloudReconectInterval);
            this.grpCloudServer.Controls.Add(this.lblCloudDestinationGroupState);
            this.grpCloudServer.Controls.Add(this.txtCloudDestinationGroup);
            this.grpCloudServer.Controls.Add(this.btnCloudRegistration);
            this.grpCloudServer.Controls.Add(this.btnCloudTestConnection);
            this.grpCloudServer.ForeColor = Color.Blue;
            this.grpCloudServer.Location = new Point(0, 10);
            this.grpCloudServer.Name = "grpCloudServer";
            this.grpCloudServer.Size = new Size(689, 150);
            this.grpCloudServer.TabIndex = 17;
            this.grpCloudServer.TabStop = false;

            this.lblCloudDestinationGroupState.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblCloudDestinationGroupState.ForeColor = SystemColors.ControlText;
            this.lblCloudDestinationGroupState.Location = new Point(106, 42);
            this.lblCloudDestinationGroupState.Name = "lblCloudDestinationGroupState";
            this.lblCloudDestinationGroupState.Size = new Size(491, 53);
            this.lblCloudDestinationGroupState.TabIndex = 28;

            this.grpTCPIPServer.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.grpTCPIPServer.Controls.Add(this.nudPOSPort);
            this.grpTCPIPServer.Controls.Add(this.txtPOSServerIP);
            this.grpTCPIPServer.Controls.Add(this.label5);
            this.grpTCPIPServer.Controls.Add(this.label9);
            this.grpTCPIPServer.ForeColor = Color.Blue;
            this.grpTCPIPServer.Location = new Point(0, 10);
            this.grpTCPIPServer.Name = "grpTCPIPServer";
            this.grpTCPIPServer.Size = new Size(689, 150);
            this.grpTCPIPServer.TabIndex = 40;
            this.grpTCPIPServer.TabStop = false;
            this.grpTCPIPServer.Text = "TCP/IP Server";

            this.grpPomServer.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.grpPomServer.Controls.Add(this.txtPomAccessToken);
            this.grpPomServer.Controls.Add(this.txtPomURL);
            this.grpPomServer.Controls.Add(this.lblPomKod);
            this.grpPomServer.Controls.Add(this.lblPomURL);
            this.grpPomServer.Controls.Add(this.lblPomStatus);
            this.grpPomServer.Controls.Add(this.btnTestPomServer);
            this.grpPomServer.ForeColor = Color.Blue;
            this.grpPomServer.Location = new Point(0, 10);
            this.grpPomServer.Name = "grpPomServer";
            this.grpPomServer.Size = new Size(688, 150);
            this.grpPomServer.TabIndex = 31;
            this.grpPomServer.TabStop = false;

            this.lblPomStatus.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblPomStatus.ForeColor = SystemColors.ControlText;
            this.lblPomStatus.Location = new Point(106, 65);
            this.lblPomStatus.Name = "lblPomStatus";
            this.lblPomStatus.Size = new Size(490, 53);
            this.lblPomStatus.TabIndex = 28;

            this.grpFileServer.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.grpFileServer.Controls.Add(this.btnFailedFolder);
            this.grpFileServer.Controls.Add(this.btnSuccessfulFolder);
            this.grpFileServer.Controls.Add(this.rbtnFileWatcher);
            this.grpFileServer.Controls.Add(this.txtFailedFolder);
            this.grpFileServer.Controls.Add(this.txtSuccessfulFolder);
            this.grpFileServer.Controls.Add(this.ntxtRepeatTimeout);
            this.grpFileServer.Controls.Add(this.rbtnIntervalWatcher);
            this.grpFileServer.Controls.Add(this.label7);
            this.grpFileServer.Controls.Add(this.txtWorkingFolder);
            this.grpFileServer.Controls.Add(this.label4);
            this.grpFileServer.Controls.Add(this.label3);
            this.grpFileServer.Controls.Add(this.label1);
            this.grpFileServer.Controls.Add(this.btnWorkingFolder);
            this.grpFileServer.Controls.Add(this.ntxtRepeatNo);
            this.grpFileServer.Controls.Add(this.label6);
            this.grpFileServer.Controls.Add(this.ntxtInterval);
            this.grpFileServer.Controls.Add(this.lblInterval);
            this.grpFileServer.ForeColor = Color.Blue;
            this.grpFileServer.Location = new Point(0, 10);
            this.grpFileServer.Name = "grpFileServer";
            this.grpFileServer.Size = new Size(689, 150);
            this.grpFileServer.TabIndex = 46;
            this.grpFileServer.TabStop = false;
            this.grpFileServer.Text = "File Server";

            this.btnFailedFolder.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnFailedFolder.Location = new Point(659, 62);
            this.btnFailedFolder.Name = "btnFailedFolder";
            this.btnFailedFolder.Size = new Size(24, 20);
            this.btnFailedFolder.TabIndex = 5;
            this.btnFailedFolder.Text = "...";
            this.btnFailedFolder.Click += new EventHandler(this.btnFailedFolder_Click);

            this.btnSuccessfulFolder.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnSuccessfulFolder.Location = new Point(659, 40);
            this.btnSuccessfulFolder.Name = "btnSuccessfulFolder";
            this.btnSuccessfulFolder.Size = new Size(24, 20);
            this.btnSuccessfulFolder.TabIndex = 3;
            this.btnSuccessfulFolder.Text = "...";
            this.btnSuccessfulFolder.Click += new EventHandler(this.btnSuccessfulFolder_Click);

            this.txtFailedFolder.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtFailedFolder.Location = new Point(163, 62);
            this.txtFailedFolder.Name = "txtFailedFolder";
            this.txtFailedFolder.Size = new Size(494, 20);
            this.txtFailedFolder.TabIndex = 4;

            this.txtSuccessfulFolder.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtSuccessfulFolder.Location = new Point(163, 40);
            this.txtSuccessfulFolder.Name = "txtSuccessfulFolder";
            this.txtSuccessfulFolder.Size = new Size(494, 20);
            this.txtSuccessfulFolder.TabIndex = 2;

            this.txtWorkingFolder.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtWorkingFolder.Location = new Point(163, 18);
            this.txtWorkingFolder.Name = "txtWorkingFolder";
            this.txtWorkingFolder.Size = new Size(494, 20);
            this.txtWorkingFolder.TabIndex = 0;

            this.label4.ForeColor = SystemColors.ControlText;
            this.label4.Location = new Point(2, 65);
            this.label4.Name = "label4";
            this.label4.Size = new Size(232, 16);
            this.label4.TabIndex = 8;
            this.label4.Text = "Neúspešne spracované účtenky";

            this.label3.ForeColor = SystemColors.ControlText;
            this.label3.Location = new Point(2, 43);
            this.label3.Name = "label3";
            this.label3.Size = new Size(224, 23);
            this.label3.TabIndex = 7;
            this.label3.Text = "Úspešne spracované účtenky";

            this.label1.ForeColor = SystemColors.ControlText;
            this.label1.Location = new Point(2, 21);
            this.label1.Name = "label1";
            this.label1.Size = new Size(196, 23);
            this.label1.TabIndex = 6;
            this.label1.Text = "Nové účtenky (pracovný)";

            this.btnWorkingFolder.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnWorkingFolder.Location = new Point(659, 17);
            this.btnWorkingFolder.Name = "btnWorkingFolder";
            this.btnWorkingFolder.Size = new Size(24, 20);
            this.btnWorkingFolder.TabIndex = 1;
            this.btnWorkingFolder.Text = "...";
            this.btnWorkingFolder.Click += new EventHandler(this.btnWorkingFolder_Click);

            this.ntxtInterval.AllowCutZero = true;
            this.ntxtInterval.AllowIncDec = true;
            this.ntxtInterval.AllowNegative = false;
            this.ntxtInterval.CharDec = '-';
            this.ntxtInterval.CharInc = '+';
            this.ntxtInterval.Enabled = false;
            this.ntxtInterval.Location = new Point(396, 104);
            this.ntxtInterval.Name = "ntxtInterval";
            this.ntxtInterval.NumericPrecision = 8;
            this.ntxtInterval.NumericScaleOnFocus = 0;
            this.ntxtInterval.NumericScaleOnLostFocus = 0;
            this.ntxtInterval.NumericValue = new decimal(new int[] { 1000, 0, 0, 0 });
            this.ntxtInterval.SelectOnEntry = true;
            this.ntxtInterval.Size = new Size(47, 20);
            this.ntxtInterval.StepIncDec = new decimal(new int[] { 1, 0, 0, 0 });
            this.ntxtInterval.TabIndex = 12;
            this.ntxtInterval.Text = "1\u00A0000";
            this.ntxtInterval.TextAlign = HorizontalAlignment.Right;
            this.ntxtInterval.ZeroIsValid = false;

            this.lblInterval.Enabled = false;
            this.lblInterval.ForeColor = SystemColors.ControlText;
            this.lblInterval.Location = new Point(290, 107);
            this.lblInterval.Name = "lblInterval";
            this.lblInterval.Size = new Size(110, 16);
            this.lblInterval.TabIndex = 11;
            this.lblInterval.Text = "Interval kontroly (ms)";

            this.pnlDevice.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.pnlDevice.BackColor = Color.White;
            this.pnlDevice.ContextMenuStrip = this.cmnuDevice;
            this.pnlDevice.Controls.Add(this.tabDevices);
            this.pnlDevice.Controls.Add(this.groupBox3);
            this.pnlDevice.Location = new Point(20, 20);
            this.pnlDevice.Name = "pnlDevice";
            this.pnlDevice.Size = new Size(693, 488);
            this.pnlDevice.TabIndex = 7;

            this.tabDevices.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.tabDevices.ContextMenuStrip = this.cmnuDevice;
            this.tabDevices.Location = new Point(3, 6);
            this.tabDevices.Name = "tabDevices";
            this.tabDevices.SelectedIndex = 0;
            this.tabDevices.Size = new Size(688, 480);
            this.tabDevices.TabIndex = 3;
            this.tabDevices.SelectedIndexChanged += new EventHandler(this.tabDevices_SelectedIndexChanged);

            this.groupBox3.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.groupBox3.ForeColor = SystemColors.ControlText;
            this.groupBox3.Location = new Point(3, 6);
            this.groupBox3.Margin = new Padding(6);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Padding = new Padding(4, 4, 6, 6);
            this.groupBox3.Size = new Size(688, 480);
            this.groupBox3.TabIndex = 1;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Zariadenie";

            this.pnlEmbedded.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.pnlEmbedded.BackColor = Color.White;
            this.pnlEmbedded.Controls.Add(this.groupBox1);
            this.pnlEmbedded.Location = new Point(20, 20);
            this.pnlEmbedded.Name = "pnlEmbedded";
            this.pnlEmbedded.Size = new Size(693, 488);
            this.pnlEmbedded.TabIndex = 16;

            this.groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.groupBox1.BackColor = Color.White;
            this.groupBox1.Controls.Add(this.chkEmbeddedLogAll);
            this.groupBox1.Controls.Add(this.chkEmbeddedLogBills);
            this.groupBox1.Controls.Add(this.chkOpenDrawerBeforeSaleEmbedded);
            this.groupBox1.Controls.Add(this.chkPrintCopyLastBillAutoEmbedded);
            this.groupBox1.Controls.Add(this.button3);
            this.groupBox1.Controls.Add(this.btnUserPasswordEmbedded);
            this.groupBox1.Controls.Add(this.label14);
            this.groupBox1.Controls.Add(this.chkAllowAppDataPathChangeEmbedded);
            this.groupBox1.Controls.Add(this.txtAppData2);
            this.groupBox1.Controls.Add(this.chkAutomaticPortControlEmbedded);
            this.groupBox1.Controls.Add(this.button4);
            this.groupBox1.Controls.Add(this.lblAppData2);
            this.groupBox1.Controls.Add(this.chkAllowsFunctionsEmbedded);
            this.groupBox1.Controls.Add(this.chkEmbeddedAllowReports);
            this.groupBox1.Controls.Add(this.chkEmbeddedNotifiIcon);
            this.groupBox1.Controls.Add(this.chkEmbeddedBallon);
            this.groupBox1.Controls.Add(this.chkKeepSerialPortOpen);
            this.groupBox1.Controls.Add(this.chkLogTemp);
            this.groupBox1.ForeColor = SystemColors.ControlText;
            this.groupBox1.Location = new Point(3, 6);
            this.groupBox1.MinimumSize = new Size(438, 177);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(688, 476);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Ďalšie nastavenia";

            this.chkPrintCopyLastBillAutoEmbedded.ForeColor = SystemColors.ControlText;
            this.chkPrintCopyLastBillAutoEmbedded.Location = new Point(8, 59);
            this.chkPrintCopyLastBillAutoEmbedded.Name = "chkPrintCopyLastBillAutoEmbedded";
            this.chkPrintCopyLastBillAutoEmbedded.Size = new Size(530, 19);
            this.chkPrintCopyLastBillAutoEmbedded.TabIndex = 22;
            this.chkPrintCopyLastBillAutoEmbedded.Text = "Tlačiť kópiu posledného bloku automaticky po predaji";

            this.chkEmbeddedNotifiIcon.ForeColor = SystemColors.ControlText;
            this.chkEmbeddedNotifiIcon.Location = new Point(8, 39);
            this.chkEmbeddedNotifiIcon.Name = "chkEmbeddedNotifiIcon";
            this.chkEmbeddedNotifiIcon.Size = new Size(322, 20);
            this.chkEmbeddedNotifiIcon.TabIndex = 1;
            this.chkEmbeddedNotifiIcon.Text = "Zobraziť notifikačnú ikonku (ikonka veľa hodín)";
            this.chkEmbeddedNotifiIcon.KeyDown += new KeyEventHandler(this.frmConfig2_KeyDown);

            this.chkEmbeddedBallon.ForeColor = SystemColors.ControlText;
            this.chkEmbeddedBallon.Location = new Point(8, 19);
            this.chkEmbeddedBallon.Name = "chkEmbeddedBallon";
            this.chkEmbeddedBallon.Size = new Size(279, 20);
            this.chkEmbeddedBallon.TabIndex = 0;
            this.chkEmbeddedBallon.Text = "Zapnúť notifikáciu (balónové správy)";
            this.chkEmbeddedBallon.KeyDown += new KeyEventHandler(this.frmConfig2_KeyDown);

            this.chkLogTemp.ForeColor = SystemColors.ControlText;
            this.chkLogTemp.Location = new Point(8, 176);
            this.chkLogTemp.Name = "chkLogTemp";
            this.chkLogTemp.Size = new Size(397, 20);
            this.chkLogTemp.TabIndex = 12;
            this.chkLogTemp.Text = "Zapisovať podrobný výpis komunikácie do dočasných dát užívateľa";
            this.chkLogTemp.CheckedChanged += new EventHandler(this.chkLogTemp_CheckedChanged);

            this.ibtnContextMenuShow.AutoSize = true;
            this.ibtnContextMenuShow.BackColor = Color.FromArgb(81, 145, 207);
            this.ibtnContextMenuShow.ButtonDisableImage = null;
            this.ibtnContextMenuShow.ButtonImage = Resources.bullet_arrow_down;
            this.ibtnContextMenuShow.ButtonText = "";
            this.ibtnContextMenuShow.ContextMenuStrip = this.cmnuDevice;
            this.ibtnContextMenuShow.Location = new Point(239, 12);
            this.ibtnContextMenuShow.Margin = new Padding(4);
            this.ibtnContextMenuShow.Name = "ibtnContextMenuShow";
            this.ibtnContextMenuShow.Size = new Size(43, 36);
            this.ibtnContextMenuShow.TabIndex = 38;
            this.ibtnContextMenuShow.ToolTip = "Zobraziť rozšírenú ponuku nástrojov";
            this.ibtnContextMenuShow.ButtonClick += new EventHandler(this.ibtnContextMenuShow_ButtonClick);

            this.AutoScaleBaseSize = new Size(5, 13);
            this.BackColor = Color.FromArgb(81, 145, 207);
            this.ClientSize = new Size(758, 617);
            this.ContextMenuStrip = this.cmnuDevice;
            this.Controls.Add(this.pnlMainPanel);
            this.Controls.Add(this.imageButton3);
            this.Controls.Add(this.ibtnQuestion);
            this.Controls.Add(this.imageButton2);
            this.Controls.Add(this.lblConfigTitle);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.ibtnShowPOSManager);
            this.Controls.Add(this.ibtnShowDevice);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.ibtnContextMenuShow);
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new Size(638, 547);
            this.Name = "frmConfig2";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Nastavenia";
            this.FormClosing += new FormClosingEventHandler(this.frmConfig2_FormClosing);
            this.FormClosed += new FormClosedEventHandler(this.frmConfig2_FormClosed);
            this.Load += new EventHandler(this.frmConfig_Load);
            this.KeyDown += new KeyEventHandler(this.frmConfig2_KeyDownForm);

            this.cmnuDevice.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.nudPOSPort)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudCloudReconectInterval)).EndInit();
            this.pnlMainPanel.ResumeLayout(false);
            this.pnlPOS.ResumeLayout(false);
            this.pnlPOS.PerformLayout();
            this.grpAdvancedSettings.ResumeLayout(false);
            this.grpAdvancedSettings.PerformLayout();
            this.grpCloudServer.ResumeLayout(false);
            this.grpCloudServer.PerformLayout();
            this.grpTCPIPServer.ResumeLayout(false);
            this.grpTCPIPServer.PerformLayout();
            this.grpPomServer.ResumeLayout(false);
            this.grpPomServer.PerformLayout();
            this.grpFileServer.ResumeLayout(false);
            this.grpFileServer.PerformLayout();
            this.pnlDevice.ResumeLayout(false);
            this.pnlEmbedded.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
