/*
 * Builds and maintains the tray icon's context menu. The root strip holds a separator and a
 * service submenu that opens the log window. One DeviceContextMenu item per output device is
 * inserted above them whenever GlobalGalviren reports the devices reloaded, and all such items are
 * removed when it reports them cleared. For a POS server client device, the single item is
 * replaced by one item per server device state once those states are known. Each DeviceContextMenu
 * offers the device's operations (reports, drawer, time setting, journal, test). Availability
 * follows device capabilities and configuration, enabled state follows the connection, and both
 * are re-evaluated on device or server state changes, marshalled to the menu's thread. For items
 * tied to a subset of a server's devices, that subset's codes are swapped into the driver around
 * each evaluation and click, then restored.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Galviren.Properties;
using Galviren.Classes.ProcessingData;
using Galviren.Classes.Device.ServerService;
using Galviren.Forms;
using System.Collections.Generic;
using Galviren.Forms2;

namespace Galviren.Classes
{
	[ComVisible(false)]
	public class GalvirenUserContextMenu
	{
		/// <summary>
		/// The root strip. Device items occupy the leading positions, followed by mnuSerarator1 and
		/// mnuServis.
		/// </summary>
		private ContextMenuStrip cmnuTryIcon;
		private System.Windows.Forms.ToolStripSeparator mnuSeparator2;
		private System.Windows.Forms.ToolStripSeparator mnuSeparator3;
		private System.Windows.Forms.ToolStripSeparator mnuSerarator1;
		private System.Windows.Forms.ToolStripMenuItem mnuServis;
		private System.Windows.Forms.ToolStripMenuItem mnuLogs;

        public GalvirenUserContextMenu()
		{
            if (GlobalGalviren.IsDebugMode)
            {
                GlobalGalviren.ServerManager.LogAction("Context menu initialization");
            }
			// Initialize must run before the device handlers are hooked, because those handlers
			// insert into cmnuTryIcon.
			Initialize();
            GlobalGalviren.OutputDevicesClear += new EventHandler(GlobalGalviren_OutputDevicesClear);
            GlobalGalviren.OutputDevicesReloaded += new EventHandler(GlobalGalviren_OutputDevicesReloaded);
            // If the devices were loaded before this menu existed, the reload handler runs now so
            // the items appear without waiting for the next event.
            if (GlobalGalviren.IsOutputDevicesLoaded)
            {
                GlobalGalviren_OutputDevicesReloaded(this, EventArgs.Empty);
            }
        }

        void GlobalGalviren_OutputDevicesReloaded(object sender, EventArgs e)
        {
            // Items are inserted at positions 0, 1, 2 and so on, so devices keep their load order
            // above the fixed entries. Example: with two devices they take indices 0 and 1, the
            // separator moves to 2 and the service entry to 3. Existing device items are not
            // removed here; the clear handler does that.
            int i = -1;
            foreach (var od in GlobalGalviren.OutputDevices)
            {
                i++;
                var newDeviceForm = new DeviceContextMenu(od, cmnuTryIcon);
                cmnuTryIcon.Items.Insert(i, newDeviceForm);
                // For server client devices, state changes are tracked, and the handler is also
                // called immediately so server device states already present are expanded right
                // away.
                if (od.ConfigDevice.DeviceType == DeviceType.POSServerClient)
                {
                    od.DeviceState.ChangeState += new DeviceState.ChangeStateHandler(DeviceState_ChangeState);
                    DeviceState_ChangeState(od, od.DeviceState);
                }
            }
        }

        void DeviceState_ChangeState(OutputDevice sender, DeviceState state)
        {
            // Only devices whose driver is a POSServerDevice are expanded; for all others this
            // handler does nothing.
            if (sender.OutputDriver is POSServerDevice)
            {
                // Invoke is synchronous: the raising thread waits while the menu is changed on the
                // thread that owns the strip.
                if (cmnuTryIcon.InvokeRequired)
                {
                    cmnuTryIcon.Invoke(new DeviceState.ChangeStateHandler(DeviceState_ChangeState), new object[] { sender, state });
                    return;
                }
                var serverDevice = sender.OutputDriver as POSServerDevice;
                // Nothing happens until the server reports at least one device state. The
                // subscription stays in place, so a later change can still expand the item.
                if (serverDevice.ServerDevicesStates.Count > 0)
                {
                    int index = -1;
                    ToolStripItem deviceItem = null;
                    // The index counts every item, separators included, so it can be used directly
                    // for Insert.
                    foreach (ToolStripItem item in cmnuTryIcon.Items)
                    {
                        index++;
                        if (item is DeviceContextMenu && (item as DeviceContextMenu).OutputDevice == sender)
                        {
                            deviceItem = item;
                            break;
                        }
                    }
                    if (deviceItem != null)
                    {
                        // Delegate removal matches on target and method, so this new delegate
                        // detaches the one added earlier. After this, further state changes do not
                        // expand the same device again.
                        sender.DeviceState.ChangeState -= new DeviceState.ChangeStateHandler(DeviceState_ChangeState);
                        cmnuTryIcon.Items.Remove(deviceItem);
                        foreach (var serverState in serverDevice.ServerDevicesStates)
                        {
                            // The new item's constructor already called SetFunctions before
                            // ServerDeviceCodes was set. SetFunctions is called again so
                            // availability reflects this subset of the server's devices.
                            var newDeviceForm = new DeviceContextMenu(sender, cmnuTryIcon);
                            newDeviceForm.ServerDeviceCodes = serverState.DeviceCodes;
                            newDeviceForm.SetFunctions(null);
                            newDeviceForm.Text = GlobalGalviren.Join(serverState.DeviceCodes, ", ");
                            // Inserting at an increasing index keeps the server states in their
                            // original order where the single item was. Example: an item at index
                            // 1 with three states becomes items at 1, 2 and 3.
                            cmnuTryIcon.Items.Insert(index, newDeviceForm);
                            index++;
                        }
                    }
                }
            }
        }

        void GlobalGalviren_OutputDevicesClear(object sender, EventArgs e)
        {
            // Matches are collected first and removed afterwards, because removing items while
            // enumerating the same collection would invalidate the enumeration.
            var toRemove = new List<object>();
            foreach (var i in cmnuTryIcon.Items)
            {
                if (i is DeviceContextMenu)
                {
                    toRemove.Add(i);
                }
            }
            foreach (var i in toRemove)
            {
                cmnuTryIcon.Items.Remove(i as ToolStripItem);
            }

        }

        #region Initialization
        private void Initialize()
		{
            this.cmnuTryIcon = new System.Windows.Forms.ContextMenuStrip();
            this.mnuSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuSerarator1 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuServis = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuLogs = new System.Windows.Forms.ToolStripMenuItem();

            // Only the separator and the service submenu are placed on the root strip; device
            // items are inserted ahead of them later.
            this.cmnuTryIcon.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuSerarator1,
            this.mnuServis});
            this.cmnuTryIcon.Name = "cmnuTryIcon2";
            this.cmnuTryIcon.Size = new System.Drawing.Size(136, 130);
            
            // this.mnuSerarator1
            //
            this.mnuSerarator1.Name = "mnuSerarator1";
            this.mnuSerarator1.Size = new System.Drawing.Size(132, 6);
            // this.mnuSeparator2
            // 
            this.mnuSeparator2.Name = "mnuSeparator2";
            this.mnuSeparator2.Size = new System.Drawing.Size(248, 6);
            // 
            // mnuSeparator3
            // 
            this.mnuSeparator3.Name = "mnuSeparator3";
            this.mnuSeparator3.Size = new System.Drawing.Size(248, 6);
            // 
            // mnuServis
            // 
            this.mnuServis.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuLogs});
            this.mnuServis.Name = "mnuServis";
            this.mnuServis.Size = new System.Drawing.Size(135, 24);
            this.mnuServis.Text = global::Galviren.Properties.Resources.MenuServis;
            // 
            // mnuLogs
            // 
            this.mnuLogs.Name = "mnuLogs";
            this.mnuLogs.Size = new System.Drawing.Size(143, 24);
            this.mnuLogs.Text = global::Galviren.Properties.Resources.MenuLogs;
            // The logs entry is the only item in the service submenu and the only handler wired
            // here.
            this.mnuLogs.Click += new System.EventHandler(this.ShowLogs);
		}
		#endregion

		#region Properties
        public ContextMenuStrip ContextMenu
        {
            get => cmnuTryIcon;
            // The device item handlers read the field, so replacing the strip here redirects later
            // insertions, removals and Invoke calls to the new strip.
            set => cmnuTryIcon = value;
        }
        #endregion
        #region Events
        public void ShowLogs(Object sender, EventArgs e) 
		{
            // A new log form is opened on every click and shown modelessly; Activate brings it to
            // the front.
            var frmLog = new frmLog();
            frmLog.Show();
            frmLog.Activate();
		}
		#endregion

        #region Public
        internal void SetFunctions(bool? p)
        {
            // Each separator is shown only if at least one visible menu item precedes it since the
            // start or the previous separator. Example: with items [device, separator, service]
            // the separator shows. With no devices, [separator, service] hides it.
            var separators = 0;
            foreach (var i in ContextMenu.Items)
            {
                if (i is ToolStripSeparator)
                {
                    (i as ToolStripSeparator).Visible = separators > 0;
                    separators = 0;
                }
                else if ((i as ToolStripMenuItem).Visible)
                {
                    separators++;
                }
            }
        }
        #endregion
    }
}

namespace Galviren.Classes 
{
    [ComVisible(false)]
    public class DeviceContextMenu : ToolStripMenuItem 
    {
		private System.Windows.Forms.ToolStripMenuItem mnuCopyLastBill;
		private System.Windows.Forms.ToolStripMenuItem mnuOpenDrawer;
        private System.Windows.Forms.ToolStripMenuItem mnuCopyJournalToJBM;
        private System.Windows.Forms.ToolStripMenuItem mnuSetDateTime;
		private System.Windows.Forms.ToolStripSeparator mnuSeparator2;
		private System.Windows.Forms.ToolStripMenuItem mnuXReport;
		private System.Windows.Forms.ToolStripSeparator mnuSeparator3;
		private System.Windows.Forms.ToolStripMenuItem mnuDayReport;
		private System.Windows.Forms.ToolStripMenuItem mnuCopyDayReport;
		private System.Windows.Forms.ToolStripMenuItem mnuIntervalReport;
		private System.Windows.Forms.ToolStripMenuItem mnuMonthReport;
		private System.Windows.Forms.ToolStripMenuItem mnuCopyMonthReport;
        private System.Windows.Forms.ToolStripMenuItem mnuTestDevice;
		private System.Windows.Forms.ToolStripSeparator mnuSerarator1;
		private System.Windows.Forms.ToolStripMenuItem mnuJournalState;
        private System.Windows.Forms.ToolStripMenuItem mnuConfirmAlarm;
        private System.Windows.Forms.ToolStripMenuItem mnuEasySale;
        /// <summary>
        /// The caption is the device's configured codes joined with ", ", or the generic device
        /// text when there are no codes.
        /// </summary>
        public DeviceContextMenu(OutputDevice device, ContextMenuStrip cmenu) : 
            base(device != null && device.ConfigDevice.Codes.Count > 0 ? GlobalGalviren.Join(device.ConfigDevice.Codes, ", ") : Galviren.Properties.Resources.Device) 
        {
            // ContextMenu is set first because the state handlers use it to decide whether to
            // marshal to the menu's thread.
            ContextMenu = cmenu;
            OutputDevice = device;
            Initialize();
            // Besides its own device, the item listens to every server's state, so a change on any
            // server re-evaluates this item.
            OutputDevice.DeviceState.ChangeState += new DeviceState.ChangeStateHandler(DeviceState_ChangeState);
            foreach (var server in GlobalGalviren.ServerManager.AllServers)
            {
                server.ServerState.ChangeState += new DeviceState.ChangeStateHandler(ServerState_ChangeState);
            }
            // Initial evaluation. Items created for a server subset are evaluated again by the
            // caller after ServerDeviceCodes is assigned.
            SetFunctions(null);
        }

        void ServerState_ChangeState(OutputDevice sender, DeviceState state)
        {
            // The sender here is the server's device, but the handler ignores it and re-evaluates
            // this item's own OutputDevice.
            DeviceState_ChangeState(sender, state);
        }

        void DeviceState_ChangeState(OutputDevice sender, DeviceState state)
        {
            // BeginInvoke queues the update without blocking the raising thread. Without a strip,
            // the update runs on the current thread.
            if (ContextMenu != null && ContextMenu.InvokeRequired)
            {
                ContextMenu.BeginInvoke(new DeviceState.ChangeStateHandler(DeviceState_ChangeState), new object[] { sender, state });
                return;
            }
            SetFunctions(null);
        }

        public OutputDevice OutputDevice { get; set; }
        public ContextMenuStrip ContextMenu { get; set; }
        /// <summary>
        /// Null or empty for ordinary device items. When set on an item for a POS server device,
        /// these codes replace the driver's ServerDeviceCodes while this item is evaluated or
        /// clicked.
        /// </summary>
        public List<String> ServerDeviceCodes { get; set; }

		#region Initialization
		private void Initialize()
		{
            this.mnuCopyLastBill = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuOpenDrawer = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuCopyJournalToJBM = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSetDateTime = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuXReport = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuDayReport = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuCopyDayReport = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuMonthReport = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuCopyMonthReport = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuIntervalReport = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuTestDevice = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEasySale = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSerarator1 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuJournalState = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuConfirmAlarm = new System.Windows.Forms.ToolStripMenuItem();

            // Separators split the dropdown into four groups: drawer and alarm; bill copy and
            // journal; reports; and time setting, simple sale and test. SetFunctions hides a
            // separator when its preceding group is empty.
            this.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuOpenDrawer,
            this.mnuConfirmAlarm,
            this.mnuSerarator1,
            this.mnuCopyLastBill,
            this.mnuJournalState,
            this.mnuCopyJournalToJBM,
            this.mnuSeparator2,
            this.mnuXReport,
            this.mnuDayReport,
            this.mnuCopyDayReport,
            this.mnuIntervalReport,
            this.mnuMonthReport,
            this.mnuCopyMonthReport,
            this.mnuSeparator3,
            this.mnuSetDateTime,
            this.mnuEasySale,
            this.mnuTestDevice});
            this.Name = "mnuOthers";
            this.Size = new System.Drawing.Size(135, 24);
            this.Image = Resources.settings_48x48;
            // 
            // mnuCopyLastBill
            // 
            this.mnuCopyLastBill.Name = "mnuCopyLastBill";
            this.mnuCopyLastBill.Size = new System.Drawing.Size(251, 24);
            this.mnuCopyLastBill.Text = global::Galviren.Properties.Resources.MenuCopyLastBill;
            // This item and the next two start hidden, but SetFunctions sets Available on all
            // three anyway.
            this.mnuCopyLastBill.Visible = false;
            this.mnuCopyLastBill.Click += new System.EventHandler(this.mnu_Click);
            // 
            // mnuOpenDrawer
            // 
            this.mnuOpenDrawer.Name = "mnuOpenDrawer";
            this.mnuOpenDrawer.Size = new System.Drawing.Size(251, 24);
            this.mnuOpenDrawer.Text = global::Galviren.Properties.Resources.MenuOpenDrawer;
            this.mnuOpenDrawer.Visible = false;
            this.mnuOpenDrawer.Click += new System.EventHandler(this.mnu_Click);
            // 
            // mnuCopyJournalToJBM
            // 
            this.mnuCopyJournalToJBM.Name = "mnuCopyJournalToJBM";
            this.mnuCopyJournalToJBM.Size = new System.Drawing.Size(251, 24);
            this.mnuCopyJournalToJBM.Text = global::Galviren.Properties.Resources.MenuCopyJournalToJBM;
            this.mnuCopyJournalToJBM.ToolTipText = global::Galviren.Properties.Resources.MenuCopyJournalToJBMDesc;
            this.mnuCopyJournalToJBM.Visible = false;
            this.mnuCopyJournalToJBM.Click += new System.EventHandler(this.mnu_Click);
            // 
            // mnuSetDateTime
            // 
            this.mnuSetDateTime.Name = "mnuSetDateTime";
            this.mnuSetDateTime.Size = new System.Drawing.Size(251, 24);
            this.mnuSetDateTime.Text = global::Galviren.Properties.Resources.MenuSetDateTime;
            this.mnuSetDateTime.Click += new System.EventHandler(this.mnu_Click);
            // 
            // mnuSeparator2
            // 
            this.mnuSeparator2.Name = "mnuSeparator2";
            this.mnuSeparator2.Size = new System.Drawing.Size(248, 6);
            // 
            // mnuXReport
            // 
            this.mnuXReport.Name = "mnuXReport";
            this.mnuXReport.Size = new System.Drawing.Size(251, 24);
            this.mnuXReport.Text = global::Galviren.Properties.Resources.MenuXReport;
            this.mnuXReport.Click += new System.EventHandler(this.mnu_Click);
            // 
            // mnuSeparator3
            // 
            this.mnuSeparator3.Name = "mnuSeparator3";
            this.mnuSeparator3.Size = new System.Drawing.Size(248, 6);
            // 
            // mnuDayReport
            // 
            this.mnuDayReport.Name = "mnuDayReport";
            this.mnuDayReport.Size = new System.Drawing.Size(251, 24);
            this.mnuDayReport.Text = global::Galviren.Properties.Resources.MenuDayReport;
            this.mnuDayReport.Click += new System.EventHandler(this.mnu_Click);
            // 
            // mnuCopyDayReport
            // 
            this.mnuCopyDayReport.Name = "mnuCopyDayReport";
            this.mnuCopyDayReport.Size = new System.Drawing.Size(251, 24);
            this.mnuCopyDayReport.Text = global::Galviren.Properties.Resources.MenuDayReportCopy;
            this.mnuCopyDayReport.Click += new System.EventHandler(this.mnu_Click);
            // 
            // mnuIntervalReport
            // 
            this.mnuIntervalReport.Name = "mnuIntervalReport";
            this.mnuIntervalReport.Size = new System.Drawing.Size(251, 24);
            this.mnuIntervalReport.Text = global::Galviren.Properties.Resources.MenuIntervalReport;
            this.mnuIntervalReport.Click += new System.EventHandler(this.mnu_Click);
            // 
            // mnuMonthReport
            // 
            this.mnuMonthReport.Name = "mnuMonthReport";
            this.mnuMonthReport.Size = new System.Drawing.Size(251, 24);
            this.mnuMonthReport.Text = global::Galviren.Properties.Resources.MenuMonthReport;
            this.mnuMonthReport.Click += new System.EventHandler(this.mnu_Click);
            // 
            // mnuCopyMonthReport
            // 
            this.mnuCopyMonthReport.Name = "mnuCopyMonthReport";
            this.mnuCopyMonthReport.Size = new System.Drawing.Size(251, 24);
            this.mnuCopyMonthReport.Text = global::Galviren.Properties.Resources.MenuMonthReportCopy;
            this.mnuCopyMonthReport.Click += new System.EventHandler(this.mnu_Click);
            // 
            // mnuTestDevice
            // 
            this.mnuTestDevice.Name = "mnuTestDevice";
            this.mnuTestDevice.Size = new System.Drawing.Size(143, 24);
            this.mnuTestDevice.Text = global::Galviren.Properties.Resources.MenuTestDevice;
            // SetFunctions never changes this item, so the test entry stays available and enabled
            // in every state.
            this.mnuTestDevice.Click += new System.EventHandler(this.mnu_Click);
            // 
            // mnuSerarator1
            // 
            this.mnuSerarator1.Name = "mnuSerarator1";
            this.mnuSerarator1.Size = new System.Drawing.Size(132, 6);
            // 
            // mnuJournalState
            // 
            this.mnuJournalState.Name = "mnuJournalState";
            this.mnuJournalState.Text = global::Galviren.Properties.Resources.MenuJournalState;
            this.mnuJournalState.Click += new System.EventHandler(this.mnu_Click);
            // 
            // mnuConfirmAlarm
            //
            this.mnuConfirmAlarm.Name = "mnuConfirmAlarm";
            this.mnuConfirmAlarm.Text = global::Galviren.Properties.Resources.MenuConfirmAlarm;
            this.mnuConfirmAlarm.Click += new System.EventHandler(this.mnu_Click);
            // 
            // mnuEasySale
            // 
            this.mnuEasySale.Name = "mnuEasySale";
            this.mnuEasySale.Text = global::Galviren.Properties.Resources.MenuSimpleSale;
            this.mnuEasySale.Click += new System.EventHandler(this.mnu_Click);
            
            
		}
		#endregion

		/// <summary>
		/// Zapne a vypne menu polozky v zavislosti od konfiguracie
		/// </summary>
		public void SetFunctions(bool? deviceIsReady)
		{
            // For an item tied to a server subset, its codes are put into the driver while
            // capabilities and connection are read. The driver's own list is saved and restored in
            // finally, even if a check throws.
            var device = this.OutputDevice;
            POSServerDevice currentServerDevice = device.OutputDriver as POSServerDevice;
            List<String> serverDevices = null;
            if (ServerDeviceCodes != null && ServerDeviceCodes.Count > 0 && currentServerDevice != null)
            {
                serverDevices = currentServerDevice.ServerDeviceCodes;
                currentServerDevice.ServerDeviceCodes = ServerDeviceCodes;
            }
            try
            {
                // The configuration section is picked by Embedded. Report items also need
                // AllowReports, and the copy, drawer, last bill and X report items need
                // AllowUserFunctions. The interval report, time, journal and alarm items depend on
                // the device capability alone.
                var allowReports = GlobalGalviren.Embedded ? GlobalGalviren.Config.Embedded.AllowReports : GlobalGalviren.Config.AllowReports;
                var allowUserFunctions = GlobalGalviren.Embedded ? GlobalGalviren.Config.Embedded.AllowUserFunctions : GlobalGalviren.Config.AllowUserFunctions;
                mnuCopyDayReport.Available = device.IsFunctionAllow(Operation.CopyDayReport) && allowUserFunctions;
                mnuCopyMonthReport.Available = device.IsFunctionAllow(Operation.CopyMonthReport) && allowUserFunctions;
                mnuIntervalReport.Available = device.IsFunctionAllow(Operation.PrintIntervalReport);
                mnuCopyLastBill.Available = device.IsFunctionAllow(Operation.CopyLastBill) && allowUserFunctions;
                mnuDayReport.Available = device.IsFunctionAllow(Operation.DayReport) && allowReports;
                mnuMonthReport.Available = device.IsFunctionAllow(Operation.MonthReport) && allowReports;
                mnuOpenDrawer.Available = device.IsFunctionAllow(Operation.OpenCashDrawer) && allowUserFunctions;
                mnuSetDateTime.Available = device.IsFunctionAllow(Operation.SetTime);
                mnuXReport.Available = device.IsFunctionAllow(Operation.XReport) && allowUserFunctions;
                mnuCopyJournalToJBM.Available = device.IsFunctionAllow(Operation.ExportJournalToExternDevice);
                mnuJournalState.Available = device.IsFunctionAllow(Operation.GetJournalMemoryState);
                mnuConfirmAlarm.Available = device.IsFunctionAllow(Operation.ConfirmInspectionRequest);
                // Simple sale ignores device capabilities. It is shown only when Core.Country.IsSK
                // or debug mode is true, and both Visible and Available are set.
                mnuEasySale.Visible = mnuEasySale.Available = Core.Country.IsSK || GlobalGalviren.IsDebugMode;


                // Every device operation is enabled only while the device reports a connection.
                // The alarm confirmation stays enabled even when disconnected.
                var state = device.DeviceState.DeviceConnected;
                mnuCopyDayReport.Enabled = state;
                mnuCopyMonthReport.Enabled = state;
                mnuIntervalReport.Enabled = state;
                mnuCopyLastBill.Enabled = state;
                mnuDayReport.Enabled = state;
                mnuMonthReport.Enabled = state;
                mnuOpenDrawer.Enabled = state;
                mnuSetDateTime.Enabled = state;
                mnuXReport.Enabled = state;
                mnuCopyJournalToJBM.Enabled = state;
                mnuJournalState.Enabled = state;
                mnuConfirmAlarm.Enabled = true;

                // Same separator rule as the root menu, but based on Available. Example: if the
                // drawer and alarm items are unavailable, the first separator is hidden so the
                // dropdown does not start with a line. If the journal group is empty, the
                // separator after it is hidden too.
                var separators = 0;
                foreach (var i in DropDownItems)
                {
                    if (i is ToolStripSeparator)
                    {
                        (i as ToolStripSeparator).Available = separators > 0;
                        separators = 0;
                    }
                    else if ((i as ToolStripMenuItem).Available)
                    {
                        separators++;
                    }
                }
            }
            finally
            {
                // The driver's list is restored only under the same condition that triggered the
                // swap, so the saved null is never written back for ordinary items.
                if (ServerDeviceCodes != null && ServerDeviceCodes.Count > 0 && currentServerDevice != null)
                {
                    currentServerDevice.ServerDeviceCodes = serverDevices;
                }
            }
        }

		#region Events
		/// <summary>
		/// Clicks from every dropdown entry land here and are dispatched by comparing the sender
		/// with each field. The device operations run with this item's server codes swapped into
		/// the driver, as in SetFunctions.
		/// </summary>
		private void mnu_Click(Object sender, EventArgs e)
		{
            var device = this.OutputDevice;
            POSServerDevice currentServerDevice = device.OutputDriver as POSServerDevice;
            List<String> serverDevices = null;
            if (ServerDeviceCodes != null && ServerDeviceCodes.Count > 0 && currentServerDevice != null)
            {
                serverDevices = currentServerDevice.ServerDeviceCodes;
                currentServerDevice.ServerDeviceCodes = ServerDeviceCodes;
            }
            try
            {
                if (sender == mnuXReport)
                {
                    device.XReport(false);
                }
                else if (sender == mnuDayReport)
                {
                    // The copy variants below call the same report methods with the two arguments
                    // reversed.
                    device.DayReport(false, true);
                }
                else if (sender == mnuMonthReport)
                {
                    device.MonthReport(false, true);
                }
                else if (sender == mnuCopyLastBill)
                {
                    device.CopyLastBill(false);
                }
                else if (sender == mnuIntervalReport)
                {
                    device.PrintIntervalReport();
                }
                else if (sender == mnuCopyDayReport)
                {
                    device.DayReport(true, false);
                }
                else if (sender == mnuCopyMonthReport)
                {
                    device.MonthReport(true, false);
                }
                else if (sender == mnuOpenDrawer)
                {
                    device.OpenDrawerWithPrinter();
                }
                else if (sender == mnuSetDateTime)
                {
                    // If a time setting form is already open anywhere in the application, it is
                    // focused instead of opening a second one. The return still runs the finally
                    // block, so the codes are restored.
                    foreach (var i in Application.OpenForms)
                    {
                        if (i is Forms.frmSetDateTime)
                        {
                            (i as Forms.frmSetDateTime).Focus();
                            return;
                        }
                    }
                    // The dialog is modal and is disposed when it closes. When embedded with a
                    // parent form set, that form owns the dialog.
                    using (var frmSetDateTime = new Forms.frmSetDateTime(device))
                    if (GlobalGalviren.Embedded && GlobalGalviren.ParentForm != null)
                    {
                        frmSetDateTime.ShowDialog(GlobalGalviren.ParentForm);
                    }
                    else
                    {
                        frmSetDateTime.ShowDialog();

                    }
                }
                else if (sender == mnuCopyJournalToJBM)
                {
                    // Journal export and simple sale both require CheckUser to succeed. Otherwise
                    // the click ends without action, with the codes still restored by finally.
                    if (!GlobalGalviren.ServerManager.CheckUser())
                    {
                        return;
                    }
                    device.ExportJournalToExternDevice(true, true);
                }
                else if (sender == mnuJournalState)
                {
                    device.GetJournalMemoryState(true);
                }
                else if (mnuConfirmAlarm == sender)
                {
                    device.ConfirmInspectionRequest(true);
                }
                else if (sender == mnuEasySale)
                {
                    if (!GlobalGalviren.ServerManager.CheckUser())
                    {
                        return;
                    }
                    // This form is shown modelessly, so the click handler returns, and the codes
                    // are restored, while the form stays open.
                    var frm = new frmUserTestCash(device);
                    frm.StartPosition = FormStartPosition.CenterScreen;
                    frm.Show();
                }
                else if (mnuTestDevice == sender)
                {
                    // OutputDevice is the same object as the local device used by the other
                    // branches.
                    OutputDevice.TestDeviceReady(true, true);
                }
            }
            catch (Exception ex)
            {
                // Any exception from an operation or dialog is passed to the global handler
                // together with the device, so a failure here does not escape the click event.
                GlobalGalviren.HandleException(device, ex, true);
            }
            finally
            {
                if (ServerDeviceCodes != null && ServerDeviceCodes.Count > 0 && currentServerDevice != null)
                {
                    currentServerDevice.ServerDeviceCodes = serverDevices;
                }
            }
        }
        #endregion
    }
}
