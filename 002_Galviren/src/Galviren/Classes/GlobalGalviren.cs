/*
 * Holds the application's shared state and services in one static class. The configuration, output
 * device list, server manager and a KelpDBGuid override are created lazily and cached in
 * ClientStorage. The app data folder, debug parameters, style, tray icon and updater are cached in
 * static fields. Every HandleException overload ends in Handle, which traces and logs through
 * WriteLog and may add a balloon tip and a message box. Work that touches the UI goes through
 * OnUI, which queues it on ParentForm's thread and logs its exceptions. Null-tolerant string,
 * number, date and type conversions, mostly as extension methods, close the class.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using Galviren.Classes.Config;
using Galviren.Classes.ProcessingData;
using Galviren.Core;
using Galviren.Properties;

namespace Galviren.Classes
{
    /// <summary>
    /// Shared state and helpers of the application. Config, ServerManager and the output devices
    /// are kept in ClientStorage, so each embedded client has its own; the rest is per process.
    /// </summary>
    [ComVisible(false)]
    public static class GlobalGalviren
    {
        /// <summary>
        /// These are the ClientStorage keys for the per-client config and device list. The config
        /// getter and setter share configLock, and building or disposing the device list shares
        /// lockDevices.
        /// </summary>
        private const string KeyConfig = "GlobalGalviren.Config";
        private static readonly object configLock = new object();
        private const string KeyOutputDevices = "GlobalGalviren.OutputDevices";
        /// <summary>
        /// This is the source name used for entries that WriteLog puts into the system event log.
        /// </summary>
        private const string EventSource = "lorviTo POS Manazer";
        private static readonly object lockDevices = new object();
        /// <summary>
        /// The folder is cached per country code, so changing the country resolves a new folder
        /// while the earlier ones are reused.
        /// </summary>
        private static readonly Dictionary<string, DirectoryInfo> appDataPaths = new Dictionary<string, DirectoryInfo>();
        private static StringParameterList debugModeParams;
        private static INotifyIcon notifyIcon;
        private static ConfigStyle configStyle;
        private static Updater updater;
        /// <summary>
        /// Re-entry guard for WriteLog on each thread. If the action log or event log writing leads
        /// back into WriteLog on the same thread, the nested call only traces and does not recurse.
        /// </summary>
        [ThreadStatic] private static bool logging;

        #region State

        public static bool Embedded { get; set; }
        public static bool IsDebugMode { get; set; }
        /// <summary>
        /// Turned on by debug mode or by a "DebugMSS=true;" entry in the debug parameters file.
        /// </summary>
        public static bool IsDebugMSS => IsDebugMode || IsDebugParams("DebugMSS");
        /// <summary>
        /// Hosted by ASP.NET: no tray icon, no progress window, no message boxes.
        /// </summary>
        public static bool AspNetBackgroundApp => System.Web.Hosting.HostingEnvironment.IsHosted;
        public static bool SkipRealAction => IsDebugParams("SkipRealAction");
        public static string ForceKelpDBGuidInConfig { get; set; }
        public static Form ParentForm { get; set; }
        public static PortControl PortControl { get; set; }
        /// <summary>
        /// Created on first use and kept for the rest of the process.
        /// </summary>
        public static Updater Updater => updater ?? (updater = new Updater());
        public static GalvirenGlobalEvents GalvirenEvents { get; } = new GalvirenGlobalEvents();
        public static string PrimaryCurrencySymbol => Country.MatchCountry("EUR", "CZK");

        public static string ProductName => Embedded ? Resources.ProductNameEmbeddedClient : "lorviTo POS Manažér";
        public static Version GalvirenVersionObj => typeof(GlobalGalviren).Assembly.GetName().Version;
        public static string GalvirenVersion => GalvirenVersionObj.ToString();
        /// <summary>
        /// ToString(3) gives major.minor.build, for example 2.5.1 for version 2.5.1.40.
        /// </summary>
        public static string GalvirenShortVersion => GalvirenVersionObj.ToString(3);

        public static string KelpDBGuid
        {
            // A value set for the current client overrides the config's. ConfigIsNull is checked
            // first, so reading the guid never triggers a config load.
            get { return ClientStorage.GetItem("GlobalGalviren.KelpDBGuid", () => (string)null) ?? (ConfigIsNull ? null : Config.KelpDBGuid); }
            set { ClientStorage.SetItem("GlobalGalviren.KelpDBGuid", value); }
        }

        /// <summary>
        /// Loaded on first use; on a first start the defaults are written to the app data folder.
        /// </summary>
        public static ConfigDriver Config
        {
            get
            {
                // Locked with the setter: a config set while another thread loads one is not overwritten.
                lock (configLock)
                {
                var config = ClientStorage.GetItem(KeyConfig, () => (ConfigDriver)null);
                if (config == null)
                {
                    // Whether the file exists is checked before loading. Embedded clients never
                    // count as a first start, so they never write the defaults.
                    bool firstStart = !Embedded && !File.Exists(ConfigDriver.ConfigFileFullName);
                    config = ConfigDriver.Load(false, null);
                    // The config is stored before Save, so a failing save still leaves the loaded
                    // config in use; the exception is only logged.
                    ClientStorage.SetItem(KeyConfig, config);
                    if (firstStart)
                    {
                        try { config.Save(); }
                        catch (Exception ex) { HandleException(ex); }
                    }
                }
                return config;
                }
            }
            set { lock (configLock) ClientStorage.SetItem(KeyConfig, value); }
        }

        /// <summary>
        /// Unlike Config, this checks without loading anything.
        /// </summary>
        public static bool ConfigIsNull => ClientStorage.GetItem(KeyConfig, () => (ConfigDriver)null) == null;

        /// <summary>
        /// A ServerManager is created for each client on its first access.
        /// </summary>
        public static ServerManager ServerManager => ClientStorage.GetItem("GlobalGalviren.ServerManager", () => new ServerManager());

        public static ConfigStyle ConfigStyle => configStyle ?? (configStyle = ConfigStyle.Load());

        public static global::Galviren.Classes.GalvirenMsg GalvirenMsg
        {
            get
            {
                // A new message helper is built on each access and attached to the current
                // ParentForm, so dialogs belong to the main window.
                var msg = global::Galviren.Classes.GalvirenMsg.GetNew();
                msg.ParentForm = ParentForm;
                return msg;
            }
        }

        public static INotifyIcon GalvirenNotifyIcon => notifyIcon ?? (notifyIcon = AspNetBackgroundApp ? (INotifyIcon)new HugNotifyIcon() : new global::Galviren.Classes.GalvirenNotifyIcon());

        /// <summary>
        /// "key=value;" pairs from DebugModeParams.txt in the app data folder, read once.
        /// </summary>
        public static StringParameterList DebugModeParams
        {
            get
            {
                if (debugModeParams == null)
                {
                    var list = new StringParameterList();
                    try
                    {
                        string file = GetFilePath("DebugModeParams.txt");
                        if (File.Exists(file))
                            list = StringParameterList.GetList(File.ReadAllText(file).Replace("\r", "").Replace("\n", ""));
                    }
                    catch (Exception ex) { Trace.TraceError(ex.ToString()); }
                    // The result is cached, and it is empty when the file is missing or
                    // unreadable. Edits to the file take effect only in a new process.
                    debugModeParams = list;
                }
                return debugModeParams;
            }
        }

        public static bool IsDebugParams(string key)
        {
            // A missing key counts as false.
            return DebugModeParams.GetValueBoolean(key, false);
        }

        #endregion

        #region App data folder

        /// <summary>
        /// lorviTo\POSManager{country} under the machine-wide application data folder, or under the
        /// user's one when the machine-wide folder cannot be written (e.g. /usr/share under Mono).
        /// </summary>
        public static DirectoryInfo AppDataPath
        {
            get
            {
                // The country code is read before the lock and decides which cached folder
                // applies.
                string code = Country.CodeForPaths;
                lock (appDataPaths)
                {
                    DirectoryInfo dir;
                    if (appDataPaths.TryGetValue(code, out dir)) return dir;
                    foreach (var type in new[] { Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolder.ApplicationData })
                    {
                        try
                        {
                            dir = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(type), "lorviTo", "POSManager" + code));
                            dir.Create();
                            // Creating the folder is not enough. A probe file is written and
                            // deleted to prove the folder is writable; if either step fails, the
                            // next candidate is tried.
                            string probe = Path.Combine(dir.FullName, ".write");
                            File.WriteAllText(probe, "");
                            File.Delete(probe);
                            // Records which candidate succeeded. It stays CommonApplicationData
                            // when both fail and the temp folder is used.
                            AppDataPathType = type;
                            break;
                        }
                        catch (Exception)
                        {
                            dir = null;
                        }
                    }
                    // When neither candidate is writable, the fallback is POSManager{code} under
                    // the temp folder, and it is not created here.
                    dir = dir ?? new DirectoryInfo(Path.Combine(Path.GetTempPath(), "POSManager" + code));
                    // The fallback is cached too, so probing runs once per country code.
                    appDataPaths[code] = dir;
                    return dir;
                }
            }
        }

        public static Environment.SpecialFolder AppDataPathType { get; private set; } = Environment.SpecialFolder.CommonApplicationData;

        public static string GetFilePath(string name)
        {
            return Path.Combine(AppDataPath.FullName, name);
        }

        #endregion

        #region Output devices

        public static event EventHandler OutputDevicesClear;
        public static event EventHandler OutputDevicesReloaded;
        public static event EventHandler ParentFormFocus;

        /// <summary>
        /// One OutputDevice per ConfigDevice of the config (active or not), built on first use.
        /// </summary>
        public static List<OutputDevice> OutputDevices
        {
            get
            {
                List<OutputDevice> list;
                lock (lockDevices)
                {
                    list = ClientStorage.GetItem(KeyOutputDevices, () => (List<OutputDevice>)null);
                    if (list != null) return list;
                    // The list is built inside the lock, so concurrent callers share one list. A
                    // null ConfigDevices gives an empty list, which is cached and not rebuilt.
                    list = (Config.ConfigDevices ?? new List<ConfigDevice>()).Select(x => new OutputDevice(x)).ToList();
                    ClientStorage.SetItem(KeyOutputDevices, list);
                }
                // Only the caller that built the list raises the event, outside the lock and
                // through OnUI.
                OnUI(() => OutputDevicesReloaded?.Invoke(null, EventArgs.Empty));
                return list;
            }
        }

        public static bool IsOutputDevicesLoaded => ClientStorage.GetItem(KeyOutputDevices, () => (List<OutputDevice>)null) != null;

        public static void DisposeOutputDevices()
        {
            List<OutputDevice> list;
            lock (lockDevices)
            {
                list = ClientStorage.GetItem(KeyOutputDevices, () => (List<OutputDevice>)null);
                if (list == null) return;
                // The list is removed from storage inside the lock and disposed outside it. A
                // concurrent OutputDevices call then builds a fresh list from the config instead
                // of receiving devices that are being disposed.
                ClientStorage.SetItem(KeyOutputDevices, (List<OutputDevice>)null);
            }
            foreach (var device in list)
            {
                // A device that fails to dispose is logged, and the rest are still disposed.
                try { device.Dispose(); }
                catch (Exception ex) { HandleException(ex); }
            }
            OnUI(() => OutputDevicesClear?.Invoke(null, EventArgs.Empty));
        }

        public static OutputDevice GetOutputDeviceByCode(DeviceInfo deviceInfo)
        {
            return GetOutputDeviceByCode(deviceInfo, true, null);
        }

        public static OutputDevice GetOutputDeviceByCode(DeviceInfo deviceInfo, bool throwEx, Bill bill)
        {
            // A null DeviceInfo means no code, which selects the first active device.
            return GetOutputDeviceByCode(deviceInfo == null ? null : deviceInfo.Code, throwEx, bill);
        }

        /// <summary>
        /// The active device having the code (case and spaces ignored); with no code the first
        /// active device. Not found: MessageException when throwEx, else null.
        /// </summary>
        public static OutputDevice GetOutputDeviceByCode(string code, bool throwEx, Bill bill)
        {
            // The code is compared after trimming and lowercasing, so " POS1 " matches a device
            // code "pos1". Inactive devices never match, even when their codes are equal.
            string wanted = code.TrimOrEmpty().ToLower();
            var active = OutputDevices.Where(x => x.ConfigDevice != null && x.ConfigDevice.Active);
            var device = wanted == "" ? active.FirstOrDefault()
                : active.FirstOrDefault(x => x.ConfigDevice.Codes != null && x.ConfigDevice.Codes.Any(c => c.TrimOrEmpty().ToLower() == wanted));
            if (device == null && throwEx)
                throw new MessageException(wanted == "" ? Resources.ConfigIssueNoDevice : string.Format("{0} ({1})", Resources.ConfigIssueNoDevice, code), TraceEventType.Error);
            return device;
        }

        #endregion

        #region Servers and UI state

        private static List<IListeningServer> ActiveServers
        {
            // Both checks below ignore inactive servers and null entries.
            get { return (ServerManager.AllServers ?? Enumerable.Empty<IListeningServer>()).Where(x => x != null && x.IsActive).ToList(); }
        }

        public static bool AnyServerIsRunning => ActiveServers.Any(x => x.IsLisening);

        public static bool AllServersAreRunning
        {
            get
            {
                var servers = ActiveServers;
                // With no active servers the result is false, whereas All over an empty list would
                // give true.
                return servers.Count > 0 && servers.All(x => x.IsLisening);
            }
        }

        /// <summary>
        /// Refreshes the tray menu and icon; the icon follows the states of the active devices
        /// (not while they are unloaded, so disposing them does not build them again).
        /// </summary>
        public static void RefreshFunction(bool deviceIsReady)
        {
            OnUI(() =>
            {
                GalvirenNotifyIcon.RefreshCM(deviceIsReady);
                if (IsOutputDevicesLoaded) GalvirenNotifyIcon.RefreshIcon(null);
            });
        }

        public static void ServerStateChange(OutputDevice sender, DeviceState state)
        {
            // A null state gives neither a balloon tip nor a menu refresh.
            if (state == null) return;
            OnUI(() => GalvirenNotifyIcon.ShowBalloonTip(state.EventText, ToToolTipIcon(state.EventType)));
            // Readiness is taken from whether any active server listens, not from the sender
            // device.
            RefreshFunction(AnyServerIsRunning);
        }

        public static odpoved AppMax()
        {
            var form = ParentForm;
            // Without a main form the command answers "not supported".
            if (form == null) return new odpoved(Command.AppMax, Resources.NotSupportedCommand);
            OnUI(() =>
            {
                form.Show();
                // A minimized window is restored before it is activated, because Show alone would
                // leave it minimized.
                if (form.WindowState == FormWindowState.Minimized) form.WindowState = FormWindowState.Normal;
                form.Activate();
            });
            // The answer returns at once, while the window work is queued on the UI thread.
            return new odpoved("", Command.AppMax);
        }

        /// <summary>
        /// Ends the program after the answer has been returned; not possible when embedded.
        /// </summary>
        public static odpoved AppExit()
        {
            var form = ParentForm;
            if (Embedded || form == null) return new odpoved(Command.AppExit, Resources.NotSupportedCommand);
            // BeginInvoke queues the exit on the form's thread, so this call can still return its
            // answer. If the form has no handle, BeginInvoke throws InvalidOperationException and
            // the exit runs directly.
            try { form.BeginInvoke(new Action(Application.Exit)); }
            catch (InvalidOperationException) { Application.Exit(); }
            return new odpoved("", Command.AppExit);
        }

        public static void OnParentFormFocus()
        {
            ParentFormFocus?.Invoke(null, EventArgs.Empty);
        }

        public static void CleanOldVersion()
        {
            Updater.CleanOldVersion();
        }

        /// <summary>
        /// Opens Help\{topic}.html next to the program.
        /// </summary>
        public static void NavigateHelp(string topic)
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(GlobalGalviren).Assembly.Location), "Help", topic + ".html");
            try
            {
                if (!File.Exists(file)) throw new FileNotFoundException(string.Format("{0}: {1}", Resources.Help, file), file);
                Process.Start(file);
            }
            catch (Exception ex)
            {
                // A missing help file is reported to the user in a message box that includes its
                // path.
                HandleException(ex, true);
            }
        }

        // LongRunning: a thread of its own, since some callers loop for good and a pool job that never ends blocks an AppDomain's unload.
        public static Task RunTask(Action action)
        {
            return Task.Factory.StartNew(() =>
            {
                try { action(); }
                catch (Exception ex)
                {
                    HandleException(ex);
                    // The exception is rethrown after logging, so the returned Task ends faulted
                    // and anyone awaiting it sees the exception.
                    throw;
                }
            }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        /// <summary>
        /// Progress for the shared progress window (0-100).
        /// </summary>
        public static void ShowProgress(int progress)
        {
            // Hosted runs have no progress window.
            if (AspNetBackgroundApp) return;
            try { Tools.Windows.Forms.InnerProgress2.Progress.ProgressValue = progress; }
            catch (Exception ex) { Trace.TraceError(ex.ToString()); }
        }

        /// <summary>
        /// Runs on the main form's thread (queued) when called from another thread.
        /// </summary>
        private static void OnUI(Action action)
        {
            // This wrapper logs exceptions, so a failure in queued UI work never reaches the
            // form's message loop.
            Action safe = () =>
            {
                try { action(); }
                catch (Exception ex) { HandleException(ex); }
            };
            var form = ParentForm;
            // Work is queued only when a live form with a handle exists and the caller is on
            // another thread. In every other case, such as on the UI thread or before the form is
            // shown, it runs synchronously.
            if (form != null && !form.IsDisposed && form.IsHandleCreated && form.InvokeRequired)
            {
                try
                {
                    form.BeginInvoke(safe);
                    return;
                }
                catch (InvalidOperationException) { }
            }
            // This is also reached when BeginInvoke fails because the handle was destroyed in the
            // meantime; the action then runs on the calling thread.
            safe();
        }

        #endregion

        #region Sessions and hubs

        public static event EventHandler<HubClientConnectionInitArgs> HubClientConnectionInit;

        public static void OnHubClientConnectionInit(object sender, HubClientConnectionInitArgs e)
        {
            HubClientConnectionInit?.Invoke(sender, e);
        }

        /// <summary>
        /// Switches the current logical thread to the client's session; an empty id returns to
        /// the default one.
        /// </summary>
        public static void OnSetCurrentSessionId(object sender, SetCurrentSessionIdArgs e)
        {
            // A whitespace-only id counts as empty.
            ClientSessionManagement.ClientIdentThread = e == null || string.IsNullOrWhiteSpace(e.SessionId) ? null : e.SessionId;
        }

        public class SetCurrentSessionIdArgs : EventArgs
        {
            public string SessionId { get; set; }
        }

        public class HubClientConnectionInitArgs : EventArgs
        {
            /// <summary>
            /// The hub's caller context (HubCallerContext).
            /// </summary>
            public object Context { get; set; }
        }

        #endregion

        #region Errors and messages

        public static void HandleException(Exception ex)
        {
            HandleException(ex, false);
        }

        public static void HandleException(Exception ex, bool showMsg)
        {
            Handle(null, ex, showMsg, null, null, null);
        }

        public static void HandleException(Exception ex, bool showMsg, string userMessage)
        {
            Handle(null, ex, showMsg, userMessage, null, null);
        }

        public static void HandleException(Exception ex, bool showMsg, string userMessage, TraceEventType type)
        {
            Handle(null, ex, showMsg, userMessage, type, null);
        }

        /// <summary>
        /// The data objects go to the trace log with the exception.
        /// </summary>
        public static void HandleException(Exception ex, bool showMsg, params object[] data)
        {
            Handle(null, ex, showMsg, null, null, data);
        }

        /// <summary>
        /// The sender (an OutputDevice or a DeviceState4) names the device in the log.
        /// </summary>
        public static void HandleException(object sender, Exception ex, bool showMsg = false, string userMessage = null)
        {
            Handle(sender, ex, showMsg, userMessage, null, null);
        }

        private static void Handle(object sender, Exception ex, bool showMsg, string userMessage, TraceEventType? type, object[] data)
        {
            if (ex == null) return;
            var me = ex as MessageException;
            // An explicit type wins, then the MessageException's own type, and otherwise Error.
            TraceEventType eventType = type ?? (me != null ? me.EventType : TraceEventType.Error);
            string message = string.IsNullOrEmpty(userMessage) ? ex.Message : userMessage;
            List<string> codes = sender is OutputDevice ? ((OutputDevice)sender).ConfigDevice?.Codes : (sender as DeviceState4)?.DeviceCodes;
            // The device codes prefix the text, for example "[pos1, pos2] " before the message.
            string prefix = codes != null && codes.Count > 0 ? "[" + codes.Join(", ") + "] " : "";
            // The short message goes to the action log, and the full text with the stack trace and
            // data goes to Trace. Only a MessageException can ask for the system event log.
            WriteLog(eventType, prefix + message, prefix + message + "\r\n" + ex + DataText(data), me != null && me.LogEvent);
            if (me != null && me.ShowBallon)
                OnUI(() => GalvirenNotifyIcon.ShowBalloonTip(message, ToToolTipIcon(eventType)));
            if (showMsg) ShowMessage(eventType, message);
        }

        public static void HandleMessage(TraceEventType type, string message, bool showMsg = false, bool logEvent = false, params object[] data)
        {
            WriteLog(type, message, message + DataText(data), logEvent);
            if (showMsg) ShowMessage(type, message);
        }

        /// <summary>
        /// Trace always; the action log (and the system event log when asked) unless this thread
        /// is already logging.
        /// </summary>
        private static void WriteLog(TraceEventType type, string message, string detail, bool logEvent)
        {
            // The timestamp goes down to microseconds, so lines written in quick succession keep
            // their order when read.
            string line = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.ffffff: ") + detail;
            // TraceEventType values are Critical 1, Error 2, Warning 4 and Information 8, so "<=
            // Error" covers both Critical and Error.
            if (type <= TraceEventType.Error) Trace.TraceError(line);
            else if (type == TraceEventType.Warning) Trace.TraceWarning(line);
            else Trace.TraceInformation(line);
            if (logging) return;
            logging = true;
            try
            {
                ServerManager.LogAction(message);
                if (logEvent)
                    new Tools.Diagnostics.EventStream().WriteEvent(EventSource, message,
                        type <= TraceEventType.Error ? EventLogEntryType.Error : type == TraceEventType.Warning ? EventLogEntryType.Warning : EventLogEntryType.Information);
            }
            catch (Exception e)
            {
                Trace.TraceError(e.ToString());
            }
            finally
            {
                logging = false;
            }
        }

        private static string DataText(object[] data)
        {
            if (data == null || data.Length == 0) return "";
            // For example, data {5, null} appends a new line followed by "Data: 5 | null".
            return "\r\nData: " + string.Join(" | ", data.Select(x => x == null ? "null" : x.ToString()));
        }

        private static void ShowMessage(TraceEventType type, string message)
        {
            // Message boxes are skipped when embedded or hosted; the log entry has already been
            // written by then.
            if (Embedded || AspNetBackgroundApp) return;
            try
            {
                if (type <= TraceEventType.Error) GalvirenMsg.ShowErrorBox(message);
                else if (type == TraceEventType.Warning) GalvirenMsg.ShowWarningBox(message);
                else GalvirenMsg.ShowInfoBox(message);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
        }

        private static ToolTipIcon ToToolTipIcon(TraceEventType type)
        {
            return type <= TraceEventType.Error ? ToolTipIcon.Error : type == TraceEventType.Warning ? ToolTipIcon.Warning : ToolTipIcon.Info;
        }

        #endregion

        #region Conversions (also as extension methods)

        public static string Join(this IEnumerable<string> list, string separator)
        {
            return list == null ? "" : string.Join(separator, list);
        }

        /// <summary>
        /// Trimmed non-empty parts; with no separators given, ";" and "," split.
        /// </summary>
        public static List<string> SplitToString(this string text, params string[] separators)
        {
            if (string.IsNullOrEmpty(text)) return new List<string>();
            if (separators == null || separators.Length == 0) separators = new[] { ";", "," };
            // For example, "a; b,,c ;" gives a, b and c. Parts that are empty after trimming are
            // dropped.
            return text.Split(separators, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).Where(x => x != "").ToList();
        }

        public static List<T> CloneList<T>(this List<T> list)
        {
            // Shallow copy: the elements themselves are shared with the source list.
            return list == null ? null : new List<T>(list);
        }

        public static string ToLowerOrDefault(this string text)
        {
            return text == null ? null : text.ToLower();
        }

        public static string ToLowerOrEmpty(this string text)
        {
            return text == null ? "" : text.ToLower();
        }

        public static string TrimOrDefault(this string text)
        {
            return text == null ? null : text.Trim();
        }

        public static string TrimOrEmpty(this string text)
        {
            return text == null ? "" : text.Trim();
        }

        public static string ToStringOrDefault(this object value)
        {
            return value == null ? null : value.ToString();
        }

        public static int? ToInt(this string text, int? defaultValue)
        {
            int result;
            // Parsed with the invariant culture, which allows a leading sign and surrounding white
            // space but no thousands separator. Null, text and overflowing values give the
            // default.
            return int.TryParse(text.TrimOrEmpty(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        /// <summary>
        /// Both "," and "." are read as the decimal separator.
        /// </summary>
        public static decimal? ToDecimal(this string text, decimal? defaultValue)
        {
            decimal result;
            // For example, "12,50" gives 12.50. Every comma becomes a dot, so "1,234.5" turns into
            // "1.234.5" and gives the default.
            return decimal.TryParse(text.TrimOrEmpty().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        /// <summary>
        /// Exact format when given, otherwise a Slovak date and time (dd.MM.yyyy HH:mm, also on a thread with
        /// another culture) or any format of the current culture.
        /// </summary>
        public static DateTime? ConvertToDateTime(this string text, string format, DateTime? defaultValue = null)
        {
            DateTime result;
            string s = text.TrimOrEmpty();
            // Parsing with the Slovak culture comes first, so day-first text is read day-first
            // even on a thread with a month-first culture. Only when that fails is the current
            // culture tried. A given format is matched exactly with the invariant culture.
            bool ok = string.IsNullOrEmpty(format) ? DateTime.TryParse(s, CultureInfo.GetCultureInfo("sk-SK"), DateTimeStyles.None, out result) || DateTime.TryParse(s, out result)
                : DateTime.TryParseExact(s, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out result);
            return ok ? result : defaultValue;
        }

        /// <summary>
        /// The value converted to the type; null, empty or unconvertible values give defaultValue.
        /// Booleans also read "1"/"0".
        /// </summary>
        public static object ConvertType(object value, Type type, object defaultValue)
        {
            // A whitespace-only string counts as a missing value.
            if (value == null || (value is string && string.IsNullOrWhiteSpace((string)value))) return defaultValue;
            try
            {
                Type target = Nullable.GetUnderlyingType(type) ?? type;
                // A value that already has the target type, or the underlying type of a nullable
                // target, is returned unchanged.
                if (target.IsInstanceOfType(value)) return value;
                string text = value.ToString().Trim();
                // "1" gives true and "0" gives false. Other text goes to Convert.ChangeType, which
                // accepts "True" or "false".
                if (target == typeof(bool) && (text == "1" || text == "0")) return text == "1";
                // Enum names are matched case-insensitively; Enum.Parse also accepts numeric text.
                if (target.IsEnum) return Enum.Parse(target, text, true);
                // The invariant culture is used, so "1.5" converts to 1.5 whatever the thread
                // culture. Any failure returns defaultValue.
                return Convert.ChangeType(text, target, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// The first attribute of type T on the enum value's field, or defaultValue.
        /// </summary>
        public static T GetAtt<T>(this Enum value, T defaultValue = null) where T : Attribute
        {
            // The field is looked up by the value's name. A value with no single field name, such
            // as combined flags or an undefined number, finds no field and gives defaultValue.
            var field = value == null ? null : value.GetType().GetField(value.ToString());
            return (field == null ? null : field.GetCustomAttributes(typeof(T), false).OfType<T>().FirstOrDefault()) ?? defaultValue;
        }

        /// <summary>
        /// Adds &lt;name&gt;value&lt;/name&gt; when the value is not null.
        /// </summary>
        public static XElement AddElement<T>(this XElement element, string name, T value)
        {
            // Only null is skipped. Value types are never null, so 0 or false are always written.
            if (element != null && value != null) element.Add(new XElement(name, value));
            return element;
        }

        #endregion
    }

    /// <summary>
    /// Events other parts of the program can hook into.
    /// </summary>
    [ComVisible(false)]
    public class GalvirenGlobalEvents
    {
        public event EventHandler<HubInitializeArgs> HubInitialize;

        public void OnHubInitialize(object sender, HubInitializeArgs e)
        {
            // With no subscribers, nothing happens.
            HubInitialize?.Invoke(sender, e);
        }

        public class HubInitializeArgs : EventArgs
        {
        }
    }
}
