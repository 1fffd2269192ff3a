/*
 * Lets a COM host run XML tasks on the shared GlobalGalviren runtime in one of two ways. A task
 * can run on the calling thread with its result left in Answer. It can also be queued for a single
 * background worker, which drains the queue in order, drops display updates that the next task
 * supersedes, and later raises AsyncAnswerEvent. Initialize must come first: it loads the config
 * and starts the worker once. The queue, wake-up event, worker flags, locks and last error live in
 * ClientStorage under keys "EmbeddedCash.<name>". Both paths share one progress form, whose events
 * reach the host only while an async task owns it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Win32;
using Galviren;
using Galviren.Classes.Config;
using Galviren.Classes.ProcessingData;
using Galviren.Classes;
using System.Runtime.InteropServices;
using System.Threading;
using System.IO;
using System.Reflection;
using System.Drawing;
using Galviren.Core;
using Tools.Net.Dns;

namespace JalbeTia
{
    /// <summary>
    /// Registers the class for COM under a fixed ProgId and CLSID with a dual class interface.
    /// ComSourceInterfaces lets COM sinks receive this class's public events through the two listed
    /// interfaces, matched by event name. That is how the host gets progress notices and async
    /// answers.
    /// </summary>
    [System.Runtime.InteropServices.ProgId("Kelp.Galviren.POSManager2")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.Guid("7E68E707-B0F1-4BF1-947B-4952CF7348E6")]
    [System.Runtime.InteropServices.ComSourceInterfaces(typeof(JalbeTia.IPOSManager), typeof(JalbeTia.IPOSManagerProgress))]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class EmbeddedCash
    {
        /// <summary>
        /// Prefix format for debug log lines: the current timestamp with six fractional-second
        /// digits, followed by a colon and a space.
        /// </summary>
        private const string F = "yyyy-MM-dd HH:mm:ss.ffffff: ";
        /// <summary>
        /// Backing flag for ProgressEventsAreRequested, set while an async task owns the progress
        /// form. Read it only through the property, which also masks it while a synchronous task
        /// runs.
        /// </summary>
        private bool progressEventsAreRequested = false;
        [DllImport("user32.dll")] internal static extern bool SetForegroundWindow(IntPtr hWnd);
        /// <summary>
        /// Per-instance wish to show the progress form. It is passed to StartProgress, and the
        /// worker also requires it, together with the task's own ShowProgress, before showing an
        /// error dialog.
        /// </summary>
        private bool showProgress = true;

        /// <summary>
        /// Hooks this instance to the events of the shared progress component, so Dispose must
        /// unhook the same handlers. Otherwise the component keeps calling into the instance. The
        /// id joins the instance count and the time of day: the third instance created at
        /// 14:05:09.123456 gets "3_140509123456".
        /// </summary>
        public EmbeddedCash()
        {
            GlobalGalviren.Embedded = true;
            Tools.Windows.Forms.InnerProgress2.Progress.InfiniteChanged += new Tools.Windows.Forms.InnerProgress2.InfiniteChangedHandler(Progress_InfiniteChanged);
            Tools.Windows.Forms.InnerProgress2.Progress.MaximumChanged += new Tools.Windows.Forms.InnerProgress2.MaximumChangedHandler(Progress_MaximumChanged);
            Tools.Windows.Forms.InnerProgress2.Progress.ProgressRefresh += new Tools.Windows.Forms.InnerProgress2.ProgressRefreshHandler(Progress_ProgressRefresh);
            Tools.Windows.Forms.InnerProgress2.Progress.TextChanged += new Tools.Windows.Forms.InnerProgress2.TextChangedHandler(Progress_TextChanged);
            Tools.Windows.Forms.InnerProgress2.Progress.ValueChanged += new Tools.Windows.Forms.InnerProgress2.ValueChangedHandler(Progress_ValueChanged);
            Tools.Windows.Forms.InnerProgress2.Progress.ReadRequestToClose += new Tools.Windows.Forms.InnerProgress2.ReadRequestToCloseHandler(Progress_ReadRequestToClose);
            Tools.Windows.Forms.InnerProgress2.Progress.LogAdded += new Tools.Windows.Forms.InnerProgress2.LogAddedHandler(Progress_LogAdded);
            // Incremented before the id is built, so the id carries this instance's number.
            // Dispose decrements it and releases shared devices when it drops below 1.
            CountInitializedInstances++;
            InstanceGuid = CountInitializedInstances.ToString() + "_" + DateTime.Now.ToString("HHmmssffffff");
            if (GlobalGalviren.IsDebugMode)
                GlobalGalviren.ServerManager.LogAction(InstanceGuid + ": Constructor EmbeddedCash. CountInitializedInstances=" + CountInitializedInstances.ToString());
        }
        #region ComVisibleFunctions

        /// <summary>
        /// Called during COM registration with the class key path under HKEY_CLASSES_ROOT. It adds
        /// the Control subkey and the CodeBase value. Every exception, including one from a missing
        /// key, is swallowed, so this method never throws.
        /// </summary>
        [ComRegisterFunction]
        public static void RegisterClass(String key)
        {
            try
            {
                // Strip off HKEY_CLASSES_ROOT\ from the passed key as I don't need it
                StringBuilder sb = new StringBuilder(key);
                sb.Replace(@"HKEY_CLASSES_ROOT\", "");

                // Open the CLSID\{guid} key for write access
                RegistryKey k = Registry.ClassesRoot.OpenSubKey(sb.ToString(), true);

                // And create the 'Control' key - this allows it to show up in 
                // the ActiveX control container 
                k.CreateSubKey("Control").Close();

                // Next create the CodeBase entry - needed if not string named and GACced.
                RegistryKey inprocServer32 = k.OpenSubKey("InprocServer32", true);
                inprocServer32.SetValue("CodeBase", Assembly.GetExecutingAssembly().CodeBase);
                inprocServer32.Close();

                // Finally close the main key
                k.Close();
            }
            catch (System.Exception)
            { }
        }


        /// <summary>
        /// Counterpart run during unregistration. Like RegisterClass, it swallows every exception
        /// and never throws.
        /// </summary>
        [ComUnregisterFunction]
        public static void UnregisterClass(String key)
        {
            try
            {
                // Strip off HKEY_CLASSES_ROOT\ from the passed key as I don't need it
                StringBuilder sb = new StringBuilder(key);
                sb.Replace(@"HKEY_CLASSES_ROOT\", "");

                // Open HKCR\CLSID\{guid} for write access
                RegistryKey k = Registry.ClassesRoot.OpenSubKey(sb.ToString(), true);

                // Delete the 'Control' key, but don't throw an exception if it does not exist
                k.DeleteSubKey("Control", false);

                // Next open up InprocServer32
                k.OpenSubKey("InprocServer32", true);

                // And delete the CodeBase key, again not throwing if missing 
                k.DeleteSubKey("CodeBase", false);
                k.Close();
            }
            catch (System.Exception)
            { }
        }

        #endregion
        #region Implementation

        /// <summary>
        /// Starts the shared progress form for a task. For async tasks it first enables forwarding
        /// of form events and raises ProgressStart asynchronously at 0 %, so the host gets a start
        /// notice. Errors are only logged, so a progress failure does not stop the task that called
        /// it.
        /// </summary>
        internal void InnerProgressStart(bool activateForm, XmlTask xmlTask, bool isAsync)
        {
            try
            {
                if (isAsync)
                {
                    // The flag is set before StartProgress so the form's start-up events already
                    // pass the gate in the form event handlers.
                    ProgressEventsAreRequested = isAsync;
                    OnProgressStart(0, "Inicializácia...");
                }
                // This instance's ShowProgress decides whether the form is shown. activateForm is
                // true for SendSync and TestProgress and false for worker starts.
                Tools.Windows.Forms.InnerProgress2.Progress.StartProgress(activateForm, ShowProgress);
                // Infinite mode is chosen only when a config is loaded. It is true when the bill's
                // output device resolves to an IPPrinter, and false for other devices or a task
                // without a bill. With no config the previous mode stays as it was.
                if (!GlobalGalviren.ConfigIsNull)
                {
                    if (xmlTask != null && xmlTask.Bill != null)
                    {
                        OutputDevice outputDevice = GlobalGalviren.GetOutputDeviceByCode(xmlTask.Bill.DeviceInfo, false, xmlTask.Bill);
                        Tools.Windows.Forms.InnerProgress2.Progress.InfiniteProgress = (outputDevice != null && outputDevice.ConfigDevice.DeviceType == DeviceType.IPPrinter);
                    }
                    else
                        Tools.Windows.Forms.InnerProgress2.Progress.InfiniteProgress = false;
                }
            }
            catch (Exception ex)
            {
                GlobalGalviren.HandleException(ex);
            }
        }

        /// <summary>
        /// Counterpart of InnerProgressStart. For async tasks, forwarding is switched off before
        /// ProgressStop is raised. OnProgressStop does not check the flag, so the host still gets
        /// the stop notice, while later form events are no longer forwarded.
        /// </summary>
        internal void InnerProgressStop(bool isAsync)
        {
            try
            {
                Tools.Windows.Forms.InnerProgress2.Progress.ProgressText = "Ukončenie...";

                if (isAsync)
                {
                    ProgressEventsAreRequested = false;
                    OnProgressStop(100, "Ukončenie...");
                }
                // A synchronous task owns the shared progress form while it runs, so an async stop
                // then leaves the form to it (the lock keeps SendSync from taking the form meanwhile).
                lock (progressLock)
                    if (!isAsync || !syncXmlTaskIsProcessing)
                        Tools.Windows.Forms.InnerProgress2.Progress.StopProgress();
            }
            catch (Exception ex)
            {
                GlobalGalviren.HandleException(ex);
            }
            finally
            {
                // Runs even when stopping throws, so no later form event is forwarded to the host
                // after this call.
                ProgressEventsAreRequested = false;
            }
        }
        #endregion
        #region Public
        /// <summary>
        /// Instance setting read by InnerProgressStart and by the worker's error-dialog check. The
        /// try blocks route any failure through ThrowEx, which stores it and rethrows.
        /// </summary>
        public bool ShowProgress
        {
            get
            {
                try
                {
                    return showProgress;
                }
                catch (Exception ex)
                {
                    ThrowEx(ex);
                }
                return true;
            }
            set
            {
                try
                {
                    showProgress = value;
                }
                catch (Exception ex)
                {
                    ThrowEx(ex);
                }
            }
        }

        /// <summary>
        /// Passes through to the backup file name of the shared public DNS resolver. Failures are
        /// stored in CashException and rethrown.
        /// </summary>
        public string DnsBackupFileName
        {
            get
            {
                try
                {
                    return DnsResolver.PublicResolver.BackupFileName;
                }
                catch (Exception ex)
                {
                    ThrowEx(ex);
                }
                return null;
            }
            set
            {
                try
                {
                   DnsResolver.PublicResolver.BackupFileName = value;
                }
                catch (Exception ex)
                {
                    ThrowEx(ex);
                }
            }
        }

        /// <summary>
        /// Exposes the resolver's backup directory as a full path string. The setter wraps the
        /// value in a DirectoryInfo, so a null or invalid path fails there and is reported through
        /// ThrowEx.
        /// </summary>
        public string DnsBackupFileLocation
        {
            get
            {
                try
                {
                    return DnsResolver.PublicResolver.BackupLocation.FullName;
                }
                catch (Exception ex)
                {
                    ThrowEx(ex);
                }
                return null;
            }
            set
            {
                try
                {
                    DnsResolver.PublicResolver.BackupLocation = new DirectoryInfo(value);
                }
                catch (Exception ex)
                {
                    ThrowEx(ex);
                }
            }
        }

        /// <summary>
        /// Inverted view of the component's RunEventsInSameThread: true here means events may run
        /// on another thread.
        /// </summary>
        public bool AllowThreadProgress
        {
            get { return !Tools.Windows.Forms.InnerProgress2.Progress.RunEventsInSameThread; }
            set { Tools.Windows.Forms.InnerProgress2.Progress.RunEventsInSameThread = !value; }
        }

        /// <summary>
        /// Async forwarding gate. It reads true only while an async task has requested events and
        /// no synchronous task is running, so a sync task's form updates never reach the host's
        /// progress handlers.
        /// </summary>
        public bool ProgressEventsAreRequested
        {
            get { return progressEventsAreRequested && !syncXmlTaskIsProcessing; }
            set { progressEventsAreRequested = value; }
        }

        /// <summary>
        /// Signatures of the public events raised to the host; each progress notice carries the
        /// current percent and text.
        /// </summary>
        public delegate void ProgressEventHandler(int percentValue, string textValue);
        public delegate void ProgressInfiniteChangedHandler(bool isInfinite);
        public delegate void ProgressLogAddHandler(string newLog);
        public delegate bool ReadRequestToCloseHandler();

        /// <summary>
        /// ProgressStart and ProgressStop are raised with BeginInvoke, through OnProgressStart and
        /// OnProgressStop. The other events are raised synchronously on the thread that raised the
        /// form event.
        /// </summary>
        public event ProgressEventHandler ProgressStart;
        public event ProgressEventHandler ProgressStop;
        public event ProgressEventHandler ProgressValueChanged;
        public event ProgressInfiniteChangedHandler ProgressInfiniteChanged;
        public event ProgressLogAddHandler ProgressLogAdd;
        public event ReadRequestToCloseHandler ReadRequestToClose;

        #region ProgressEvents
        private void Progress_StopProgressEvent(object sender, Tools.Windows.Forms.InnerProgress2.StopProgressEventArgs e)
        {
            try
            {
                if (!ProgressEventsAreRequested)
                    return;

                if (ProgressStop != null)
                    ProgressStop(e.InnerProgress.ProgressValuePercent, e.InnerProgress.ProgressText);
            }
            catch (Exception ex)
            {
                ThrowExSt(ex, false);
            }
        }

        /// <summary>
        /// Raises ProgressStop without waiting for the host; EndAsyncEvent completes the call.
        /// Unlike the form handlers it ignores ProgressEventsAreRequested, which is why
        /// InnerProgressStop can clear the flag first and still notify. Any exception here is
        /// logged, not thrown.
        /// </summary>
        public void OnProgressStop(int percentValue, string text)
        {
            try
            {
                if (ProgressStop != null)
                {
                    ProgressStop.BeginInvoke(percentValue, text, new AsyncCallback(EndAsyncEvent), null);
                }
            }
            catch (Exception ex)
            {
                ThrowExSt(ex, false);
            }
        }

        private void Progress_StartProgressEvent(object sender, Tools.Windows.Forms.InnerProgress2.StartProgressEventArgs e)
        {
            try
            {
                if (!ProgressEventsAreRequested)
                    return;

                if (ProgressStart != null)
                    ProgressStart(e.InnerProgress.ProgressValuePercent, e.InnerProgress.ProgressText);
            }
            catch (Exception ex)
            {
                ThrowExSt(ex, false);
            }
        }

        /// <summary>
        /// Raises ProgressStart asynchronously in the same way. InnerProgressStart calls it with 0
        /// and its initialization text.
        /// </summary>
        public void OnProgressStart(int percentValue, string text)
        {
            try
            {
                if (ProgressStart != null)
                {
                    ProgressStart.BeginInvoke(percentValue, text, new AsyncCallback(EndAsyncEvent), null);
                }
            }
            catch (Exception ex)
            {
                ThrowExSt(ex, false);
            }
        }

        /// <summary>
        /// Completion callback for the BeginInvoke calls. It casts the result to the remoting
        /// AsyncResult to get the delegate back, then calls EndInvoke, which rethrows any exception
        /// from the host handler. That exception is logged at Information level instead of escaping
        /// on the pool thread.
        /// </summary>
        private void EndAsyncEvent(IAsyncResult iar)
        {
            try
            {
                var ar = (System.Runtime.Remoting.Messaging.AsyncResult)iar;
                var invokedMethod = (ProgressEventHandler)ar.AsyncDelegate;

                invokedMethod.EndInvoke(iar);
            }
            catch (Exception ex)
            {
                GlobalGalviren.HandleException(ex, false, ex.Message, System.Diagnostics.TraceEventType.Information);
            }
        }


        /// <summary>
        /// Forwards value changes to the host only while an async task owns the form. In debug mode
        /// each of the three outcomes (gate closed, forwarded, no handler attached) is logged with
        /// percent and text.
        /// </summary>
        private void Progress_ValueChanged(object sender, Tools.Windows.Forms.InnerProgress2.ValueChangedEventArgs e)
        {
            try
            {
                if (!ProgressEventsAreRequested)
                {
                    if (GlobalGalviren.IsDebugMode)
                        GlobalGalviren.ServerManager.LogAction(string.Format("ValueChanged (progress off): {0}% - {1} ", e.InnerProgress.ProgressValuePercent, e.InnerProgress.ProgressText));

                    return;
                }

                if (ProgressValueChanged != null)
                {
                    if (GlobalGalviren.IsDebugMode)
                        GlobalGalviren.ServerManager.LogAction(string.Format("ValueChanged: {0}% - {1} ", e.InnerProgress.ProgressValuePercent, e.InnerProgress.ProgressText));

                    ProgressValueChanged(e.InnerProgress.ProgressValuePercent, e.InnerProgress.ProgressText);
                }
                else
                {
                    if (GlobalGalviren.IsDebugMode)
                        GlobalGalviren.ServerManager.LogAction(string.Format("ValueChanged (fox not ready): {0}% - {1} ", e.InnerProgress.ProgressValuePercent, e.InnerProgress.ProgressText));
                }
            }
            catch (Exception ex)
            {
                ThrowExSt(ex, false);
            }
        }

       

        /// <summary>
        /// A text change is reported through the same ProgressValueChanged event, with the current
        /// percent, so the host needs no separate text event.
        /// </summary>
        private void Progress_TextChanged(object sender, Tools.Windows.Forms.InnerProgress2.TextChangedEventArgs e)
        {
            try
            {
                if (!ProgressEventsAreRequested)
                    return;

                if (ProgressValueChanged != null)
                    ProgressValueChanged(e.InnerProgress.ProgressValuePercent, e.InnerProgress.ProgressText);
            }
            catch (Exception ex)
            {
                ThrowExSt(ex, false);
            }
        }
        private void Progress_RequestClose(object sender, EventArgs e)
        {
            if (!ProgressEventsAreRequested)
                return;
        }

        private void Progress_ProgressRefresh(object sender, Tools.Windows.Forms.InnerProgress2.ProgressRefreshEventArgs e)
        {
            if (!ProgressEventsAreRequested)
                return;
        }

        private void Progress_MaximumChanged(object sender, Tools.Windows.Forms.InnerProgress2.MaximumChangedEventArgs e)
        {
            if (!ProgressEventsAreRequested)
                return;
        }

        /// <summary>
        /// Passes each new log line to the host, gated like the other form events. Exceptions from
        /// the handler are logged, not rethrown.
        /// </summary>
        private void Progress_LogAdded(object sender, Tools.Windows.Forms.InnerProgress2.LogAddedEventArgs e)
        {
            try
            {
                if (!ProgressEventsAreRequested)
                    return;

                if (ProgressLogAdd != null)
                    ProgressLogAdd(e.NewLog);
            }
            catch (Exception ex)
            {
                ThrowExSt(ex, false);
            }
        }

        /// <summary>
        /// Tells the host when the form switches between determinate and infinite mode, for example
        /// after InnerProgressStart picks infinite for an IP printer.
        /// </summary>
        private void Progress_InfiniteChanged(object sender, Tools.Windows.Forms.InnerProgress2.InfiniteChangedEventArgs e)
        {
            try
            {
                if (!ProgressEventsAreRequested)
                    return;

                if (ProgressInfiniteChanged != null)
                    ProgressInfiniteChanged(e.InnerProgress.InfiniteProgress);
            }
            catch (Exception ex)
            {
                ThrowExSt(ex, false);
            }
        }

        /// <summary>
        /// Asks the host's ReadRequestToClose handler and returns its answer to the progress
        /// component. The result is false when forwarding is off, when no handler is attached, or
        /// when the handler throws.
        /// </summary>
        private bool Progress_ReadRequestToClose(object sender, Tools.Windows.Forms.InnerProgress2.ReadRequestToCloseEventArgs e)
        {
            try
            {
                if (!ProgressEventsAreRequested)
                    return false;

                if (ReadRequestToClose != null)
                    return ReadRequestToClose();
            }
            catch (Exception ex)
            {
                ThrowExSt(ex, false);
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Runs the progress form synchronously. The outer range is set to 5 with value 1. Then for
        /// i = 1 to 4, an inner range from i to i+1 runs Test2, with infinite mode alternating and
        /// starting as false at i = 1. Every exception is swallowed, and the form is always stopped
        /// as a sync stop.
        /// </summary>
        public void TestProgress()
        {
            try
            {
                Tools.Windows.Forms.InnerProgress2.Progress.FormStartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                InnerProgressStart(true, null, false);
                Tools.Windows.Forms.InnerProgress2.Progress.ProgressSet(100, "init");
                Tools.Windows.Forms.InnerProgress2.Progress.ProgressValue = 0;
                int maxi = 5;
                Tools.Windows.Forms.InnerProgress2.Progress.ProgressSet(maxi, "init");
                Tools.Windows.Forms.InnerProgress2.Progress.ProgressValue = 1;
                Tools.Windows.Forms.InnerProgress2.Progress.ProgressText = "Komunikácia...";
                Thread.Sleep(1000);

                bool infinite = true;
                for (int i = 1; i < maxi; i++)
                {
                    Tools.Windows.Forms.InnerProgress2.Progress.InnerProgressStart(i, i + 1, "Vykonanie úlohy...");
                    // The finally closes the inner range even when Test2 throws, so the outer
                    // range is restored before the catch ends the test.
                    try
                    {
                        infinite = !infinite;
                        Tools.Windows.Forms.InnerProgress2.Progress.InfiniteProgress = infinite;
                        Test2();
                    }
                    finally
                    {
                        Tools.Windows.Forms.InnerProgress2.Progress.InnerProgressStop();
                    }

                }

                Tools.Windows.Forms.InnerProgress2.Progress.InfiniteProgress = false;
                Tools.Windows.Forms.InnerProgress2.Progress.ProgressText = "Ukončenie...";
            }
            catch (Exception) { }
            InnerProgressStop(false);
        }

        /// <summary>
        /// Inner loop of the test: 20 steps 30 ms apart, each setting value and text and adding a
        /// log line. Any exception raised in the loop reaches TestProgress's catch.
        /// </summary>
        private void Test2()
        {
            Tools.Windows.Forms.InnerProgress2.Progress.ProgressSet(20, "Inner progress...");
            Tools.Windows.Forms.InnerProgress2.Progress.ProgressValue = 0;
            for (int o = 0; o < 20; o++)
            {
                Thread.Sleep(30);
                Tools.Windows.Forms.InnerProgress2.Progress.ProgressValue = o;
                Tools.Windows.Forms.InnerProgress2.Progress.ProgressAddLog(o.ToString());
                Tools.Windows.Forms.InnerProgress2.Progress.CheckReguestToCloseAndThrowException();
                Tools.Windows.Forms.InnerProgress2.Progress.ProgressText = "Hodnota " + o.ToString();
            }
        }

        /// <summary>
        /// Casts between int and the CountryCode enum with no range check, so the host passes and
        /// gets the enum's numeric value.
        /// </summary>
        public int CountryCode
        {
            get
            {
                return (int)Galviren.Core.Country.CurrentCountry;
            }
            set
            {
                Galviren.Core.Country.SetCurrentCountry((Galviren.Core.CountryCode)value);
            }
        }

        public string CertificatesFullPath
        {
            get
            {
                return GlobalGalviren.ServerManager.CertificatesFullPath;
            }
            set
            {
                GlobalGalviren.ServerManager.CertificatesFullPath = value;
            }
        }

        /// <summary>
        /// Action form of Catch, adapted to the generic version by returning a dummy 0.
        /// </summary>
        private static void Catch(Action a)
        {
            Catch<int>(() => { a(); return 0; });
        }

        /// <summary>
        /// Runs f and turns any exception into a CashException through ThrowExSt. With one argument
        /// ThrowExSt stores the error in CashExceptionStatic and always ends by throwing, so
        /// callers see that exception rather than a default value. Every ClientStorage-backed
        /// property below is wrapped in it.
        /// </summary>
        private static T Catch<T>(Func<T> f)
        {
            try
            {
                return f();
            }
            catch(Exception ex)
            {
                ThrowExSt(ex);
                return default(T);
            }
        }

        /// <summary>
        /// Worker thread started by the first Initialize, kept in ClientStorage under "Thr"; the
        /// factory value is null.
        /// </summary>
        internal static Thread Thr
        {
            get
            {
                return Catch(() => ClientStorage.GetItem("Thr", () => (Thread)null));
            }
            set
            {
                Catch(() => ClientStorage.SetItem("Thr", value));
            }
        }

        /// <summary>
        /// Last error, held in ClientStorage. When nothing is stored yet, the factory supplies a
        /// CashException with a generic message. A stored null is replaced by an empty
        /// CashException, so readers never get null.
        /// </summary>
        public static CashException CashExceptionStatic 
        { 
            get
            {                
                return Catch(() => ClientStorage.GetItem("CashExceptionStatic", () => new CashException("Neznáma chyba."))) ?? new CashException();
            }
            set
            {
                Catch(() => ClientStorage.SetItem("CashExceptionStatic", value));
            }
        }

        /// <summary>
        /// Instance view of the same stored error. ThrowEx writes it, so the host can read the last
        /// failure even after a call that did not throw.
        /// </summary>
        public CashException CashException 
        {
            get
            {
                return CashExceptionStatic;
            }
            set
            {
                CashExceptionStatic = value;
            }
        }
        
        /// <summary>
        /// Stored under "EmbeddedCash.LastBillNo"; the factory value is 0.
        /// </summary>
        public int LastBillNo
        {
            get {
                return Catch(()=>ClientStorage.GetItem(string.Format("{0}.{1}", nameof(EmbeddedCash), "LastBillNo"), () => 0));
            }
            set
            {
                Catch(()=> ClientStorage.SetItem(string.Format("{0}.{1}", nameof(EmbeddedCash), "LastBillNo"), value));
            }
        }
        
        /// <summary>
        /// Result of the last synchronous task as answer-collection text. SendSync sets it to ""
        /// before sending, so a task whose bill has no answer collection leaves it empty rather
        /// than keeping the previous answer. A stored null reads as "".
        /// </summary>
        public string Answer
        {
            get
            {
                return Catch(() => ClientStorage.GetItem(string.Format("{0}.{1}", nameof(EmbeddedCash), "Answer"), () => "")) ?? "";
            }
            set
            {
                Catch(() => ClientStorage.SetItem(string.Format("{0}.{1}", nameof(EmbeddedCash), "Answer"), value));
            }
        }

        /// <summary>
        /// Host window handle behind ParentApplicationHandle. Zero means no window, and both the
        /// focus handler and the worker then skip SetForegroundWindow.
        /// </summary>
        private static IntPtr intPtr
        {
            get
            {
                return Catch(() => ClientStorage.GetItem(string.Format("{0}.{1}", nameof(EmbeddedCash), "intPtr"), () => new IntPtr(0)));
            }
            set
            {
                Catch(() => ClientStorage.SetItem(string.Format("{0}.{1}", nameof(EmbeddedCash), "intPtr"), value));
            }
        }

        /// <summary>
        /// Exposes the handle as a 32-bit int. IntPtr.ToInt32 throws OverflowException in a 64-bit
        /// process for values outside the int range, and that exception goes through ThrowEx.
        /// </summary>
        public int ParentApplicationHandle
        {
            get
            {
                try
                {
                    return intPtr.ToInt32();
                }
                catch (Exception ex)
                {
                    ThrowEx(ex);
                }
                return 0;
            }
            set
            {
                try
                {
                    intPtr = new IntPtr(value);
                }
                catch (Exception ex)
                {
                    ThrowEx(ex);
                }
            }
        }

        /// <summary>
        /// Setting either coordinate keeps the other one from the current location. It also
        /// switches the form to manual start position, since Windows Forms honours Location only in
        /// that mode.
        /// </summary>
        public int LocationX
        {
            get
            {
                try
                {
                    return Tools.Windows.Forms.InnerProgress2.Progress.FormLocation.X;
                }
                catch (Exception ex)
                {
                    ThrowEx(ex);
                }
                return 0;
            }
            set
            {
                try
                {
                    Tools.Windows.Forms.InnerProgress2.Progress.FormLocation = new Point(value, Tools.Windows.Forms.InnerProgress2.Progress.FormLocation.Y);
                    Tools.Windows.Forms.InnerProgress2.Progress.FormStartPosition = System.Windows.Forms.FormStartPosition.Manual;
                }
                catch (Exception ex)
                {
                    ThrowEx(ex);
                }
            }
        }

        /// <summary>
        /// Same as LocationX, for the vertical coordinate.
        /// </summary>
        public int LocationY
        {
            get
            {
                try
                {
                    return Tools.Windows.Forms.InnerProgress2.Progress.FormLocation.Y;
                }
                catch (Exception ex)
                {
                    ThrowEx(ex);
                }
                return 0;
            }
            set
            {
                try
                {
                    Tools.Windows.Forms.InnerProgress2.Progress.FormLocation = new Point(Tools.Windows.Forms.InnerProgress2.Progress.FormLocation.X, value);
                    Tools.Windows.Forms.InnerProgress2.Progress.FormStartPosition = System.Windows.Forms.FormStartPosition.Manual;
                }
                catch (Exception ex)
                {
                    ThrowEx(ex);
                }
            }
        }

        /// <summary>
        /// Guards Xmls. The lock object is fetched from ClientStorage under a fixed key instead of
        /// a field, so instances that receive the same stored object lock on the same monitor.
        /// </summary>
        private static object xmlsLock
        {
            get
            {
                return ClientStorage.GetItem(string.Format("{0}.{1}", nameof(EmbeddedCash), "xmlsLock"), () => new object());
            }
        }
        
        /// <summary>
        /// Guards the hand-off of the progress form between a synchronous task and the worker.
        /// syncXmlTaskIsProcessing is set under it, and the form is closed under it both in
        /// InnerProgressStop and in the worker's final step.
        /// </summary>
        private static object progressLock
        {
            get
            {
                return ClientStorage.GetItem(string.Format("{0}.{1}", nameof(EmbeddedCash), "progressLock"), () => new object());
            }
        }

        /// <summary>
        /// Pending async tasks in submission order. Adds and removals happen under xmlsLock, and
        /// the worker always handles index 0. Count is also read without the lock when polling.
        /// </summary>
        private static List<EmbeddedXmlTask> Xmls
        {
            get
            {
                return Catch( () => ClientStorage.GetItem(string.Format("{0}.{1}", nameof(EmbeddedCash), "Xmls"), () => new List<EmbeddedXmlTask>()));
            }
            set
            {
                Catch(() => ClientStorage.SetItem(string.Format("{0}.{1}", nameof(EmbeddedCash), "Xmls"), value));
            }
        }

        #region Thread
        /// <summary>
        /// Wake-up signal for the worker. SendAsync, SendSync and WaitForAsyncTasks set it, and
        /// SendXML waits on it. Being auto-reset, one wait consumes one signal.
        /// </summary>
        private static AutoResetEvent ars
        {
            get
            {
                return 
                    Catch(() => 
                        ClientStorage.GetItem(
                            string.Format("{0}.{1}", nameof(EmbeddedCash), "ars"), 
                            () => new AutoResetEvent(false)
                        )
                    );
            }
            set
            {
                Catch(()=>ClientStorage.SetItem(string.Format("{0}.{1}", nameof(EmbeddedCash), "ars"), value));
            }
        }

        /// <summary>
        /// Set by WaitForAsyncTasks and cleared by the worker after each batch.
        /// </summary>
        private static bool breakThread
        {
            get
            {
                return Catch(()=>ClientStorage.GetItem(string.Format("{0}.{1}", nameof(EmbeddedCash), "breakThread"), () => false));
            }
            set
            {
                Catch(() => ClientStorage.SetItem(string.Format("{0}.{1}", nameof(EmbeddedCash), "breakThread"), value));
            }
        }

        /// <summary>
        /// True while the worker is draining the queue; WaitForAsyncTasks polls it to decide how
        /// long to block.
        /// </summary>
        private static bool threadIsExecuting
        {
            get
            {
                return Catch(()=>ClientStorage.GetItem(string.Format("{0}.{1}", nameof(EmbeddedCash), "threadIsExecuting"), () => false));
            }
            set
            {
                Catch(()=>ClientStorage.SetItem(string.Format("{0}.{1}", nameof(EmbeddedCash), "threadIsExecuting"), value));
            }
        }

        

        /// <summary>
        /// Becomes true once the first Initialize has started the worker. Later Initialize calls
        /// reload the config instead of starting another thread and, when synchronous, first wait
        /// for queued tasks.
        /// </summary>
        public static bool InitializedThread
        {
            get
            {
                return Catch(() => ClientStorage.GetItem(string.Format("{0}.{1}", nameof(EmbeddedCash), "InitializedThread"), () => false));
            }
            set
            {
                Catch(() => ClientStorage.SetItem(string.Format("{0}.{1}", nameof(EmbeddedCash), "InitializedThread"), value));
            }
        }
        #endregion
        /// <summary>
        /// Public entry point, always synchronous. The worker uses the private overload with sync
        /// false when it replays an Initialize that was queued after a wait timed out.
        /// </summary>
        public void Initialize(string xmlConfig)
        {
            Initialize(xmlConfig, true);
        }

        private void Initialize(string xmlConfig, bool sync)
        {            
            try
            {
                if (GlobalGalviren.PortControl == null)
                    GlobalGalviren.PortControl = new PortControl();
                GlobalGalviren.Embedded = true;

                // When the worker already runs, a synchronous call first waits for queued tasks,
                // passing 10000 as the limit, which is compared in milliseconds. If they do not
                // finish, the call is queued as "Initialize " plus the config and returns. The
                // worker later removes the 11 leading characters ("Initialize".Length + 1) and
                // calls this method again with sync false.
                if (InitializedThread && sync)
                {
                    try
                    {
                        WaitForAsyncTasks(10000);
                    }
                    catch (Exception)
                    {
                        GlobalGalviren.ServerManager.LogAction("Inicializácia objektu nie je možná (ešte nie sú dokončené predchádzajúce úlohy) a bude vykonaná asynchrónne.");
                        SendAsync("Initialize " + xmlConfig, false);
                        return;
                    }
                }

                // Loaded on every call, before the branch below, so both the first and later calls
                // replace GlobalGalviren.Config.
                GlobalGalviren.Config = ConfigDriver.Load(true, xmlConfig);
                if (GlobalGalviren.IsDebugMode)
                    GlobalGalviren.ServerManager.LogAction(InstanceGuid + ": Initialize. CountInitializedInstances=" + CountInitializedInstances.ToString());
                // First initialization: starts the log, releases output devices and subscribes the
                // static focus handler. It then starts the worker as a background thread, which
                // does not keep the process alive, with the caller's UI culture so text built on
                // the worker uses the same language.
                if (!InitializedThread)
                {
                    if (GlobalGalviren.IsDebugMode)
                    {
                        GlobalGalviren.ServerManager.LogAction(InstanceGuid + ": Initialize threads.");
                    }
                    GlobalGalviren.ServerManager.StartLog();
                    GlobalGalviren.DisposeOutputDevices();
                    GlobalGalviren.ParentFormFocus += new EventHandler(GlobalGalviren_ParentFormFocus);
                    Thr = new Thread(new ThreadStart(SendXML));
                    Thr.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
                    Thr.IsBackground = true;
                    Thr.Start();
                    InitializedThread = true;
                }
                else
                {
                    // Later calls release the output devices and have the server manager load the
                    // new config instead of starting a thread.
                    GlobalGalviren.DisposeOutputDevices();
                    GlobalGalviren.ServerManager.LoadNewConfig(false, false);
                }
                GlobalGalviren.GalvirenNotifyIcon.SetEmbedded();
            }
            catch (Exception ex)
            {
                ThrowEx(ex);
            }
        }

        /// <summary>
        /// Static handler, so it needs no instance; it brings the host window to the front when a
        /// handle was set.
        /// </summary>
        private static void GlobalGalviren_ParentFormFocus(object sender, EventArgs e)
        {
            try
            {
                if (intPtr.ToInt64() != 0)
                    SetForegroundWindow(intPtr);
            }
            catch (Exception ex)
            {
                GlobalGalviren.HandleException(ex);
            }
        }

        /// <summary>
        /// Shared instance counter. The setter clamps at 0: a Dispose with the count already at 0
        /// stores 0 rather than -1.
        /// </summary>
        public static int CountInitializedInstances
        {
            get
            {
                return Catch(()=> ClientStorage.GetItem(string.Format("{0}.{1}", nameof(EmbeddedCash), "CountInitializedInstances"), ()=>0));
            }
            set
            {
                Catch(()=> ClientStorage.SetItem(string.Format("{0}.{1}", nameof(EmbeddedCash), "CountInitializedInstances"), Math.Max(value, 0)));
            }
        }

        /// <summary>
        /// Hidden from COM and stored under a fixed key rather than a field; it is used to tag
        /// debug log lines.
        /// </summary>
        [ComVisible(false)]
        public string InstanceGuid
        {
            get
            {
                return Catch(()=>ClientStorage.GetItem(string.Format("{0}.{1}", nameof(EmbeddedCash), "InstanceGuid"), ()=>""))??"";
            }
            set
            {
                Catch(()=>ClientStorage.SetItem(string.Format("{0}.{1}", nameof(EmbeddedCash), "InstanceGuid"), value));
            }
        }

        public string KelpDBGuid
        {
            get { return GlobalGalviren.KelpDBGuid; }
            set { GlobalGalviren.KelpDBGuid = value; }
        }

        /// <summary>
        /// Stored string; reads as "" when unset or when null was stored.
        /// </summary>
        public string KelpClientGuid
        {
            get
            {
                return Catch(()=>ClientStorage.GetItem(string.Format("{0}.{1}", nameof(EmbeddedCash), "KelpClientGuid"), () => "")) ?? "";
            }
            set
            {
                Catch(()=>ClientStorage.SetItem(string.Format("{0}.{1}", nameof(EmbeddedCash), "KelpClientGuid"), value));
            }
        }

        public string KelpVersion
        {
            get
            {
                return Catch(()=>ClientStorage.GetItem(string.Format("{0}.{1}", nameof(EmbeddedCash), "KelpVersion"), () => "")) ?? "";
            }
            set
            {
                Catch(()=>ClientStorage.SetItem(string.Format("{0}.{1}", nameof(EmbeddedCash), "KelpVersion"), value));
            }
        }

        /// <summary>
        /// Read-only in effect: the setter ignores its value and the getter returns
        /// GlobalGalviren's version.
        /// </summary>
        public string GalvirenVersion
        {
            get { return GlobalGalviren.GalvirenVersion; }
            set { }
        }

        /// <summary>
        /// Undoes the constructor: decrements the shared count and unhooks the handlers. Removing
        /// them with new delegate instances works because delegates compare equal by target and
        /// method. Errors go through ThrowEx and are rethrown.
        /// </summary>
        public void Dispose()
        {
            try
            {
                CountInitializedInstances--;
                GlobalGalviren.ParentFormFocus -= new EventHandler(GlobalGalviren_ParentFormFocus);
                Tools.Windows.Forms.InnerProgress2.Progress.InfiniteChanged -= new Tools.Windows.Forms.InnerProgress2.InfiniteChangedHandler(Progress_InfiniteChanged);
                Tools.Windows.Forms.InnerProgress2.Progress.MaximumChanged -= new Tools.Windows.Forms.InnerProgress2.MaximumChangedHandler(Progress_MaximumChanged);
                Tools.Windows.Forms.InnerProgress2.Progress.ProgressRefresh -= new Tools.Windows.Forms.InnerProgress2.ProgressRefreshHandler(Progress_ProgressRefresh);
                Tools.Windows.Forms.InnerProgress2.Progress.TextChanged -= new Tools.Windows.Forms.InnerProgress2.TextChangedHandler(Progress_TextChanged);
                Tools.Windows.Forms.InnerProgress2.Progress.ValueChanged -= new Tools.Windows.Forms.InnerProgress2.ValueChangedHandler(Progress_ValueChanged);
                Tools.Windows.Forms.InnerProgress2.Progress.ReadRequestToClose -= new Tools.Windows.Forms.InnerProgress2.ReadRequestToCloseHandler(Progress_ReadRequestToClose);
                Tools.Windows.Forms.InnerProgress2.Progress.LogAdded -= new Tools.Windows.Forms.InnerProgress2.LogAddedHandler(Progress_LogAdded);
                if (GlobalGalviren.IsDebugMode)
                    GlobalGalviren.ServerManager.LogAction(InstanceGuid + ": Dispose embedded. CountInitializedInstances=" + CountInitializedInstances.ToString());
                // Devices and the tray icon are released only when the last instance is disposed.
                // They are shared through GlobalGalviren.
                if (CountInitializedInstances < 1)
                {
                    GlobalGalviren.GalvirenNotifyIcon.SetVisible(false);
                    GlobalGalviren.DisposeOutputDevices();
                }


            }
            catch (Exception ex)
            {
                ThrowEx(ex);
            }
        }

        /// <summary>
        /// Raised for async tasks whose bill asks for an answer, with the document id, the task XML
        /// and the answer text. The worker raises it only once its queue is empty.
        /// </summary>
        public delegate void AsyncAnswerHandler(string documentIdent, string givenTask, string answerXml);

        public event AsyncAnswerHandler AsyncAnswerEvent;

        /// <summary>
        /// Host entry for a synchronous task. Empty XML fails before any progress starts. Every
        /// error is stored through ThrowEx without throwing and is also returned in Answer as a
        /// one-item answer collection, so the caller reads Answer rather than catching.
        /// </summary>
        public void SendSync(string xml)
        {
            try
            {
                if (string.IsNullOrEmpty(xml))
                    throw new MessageException("Aplikácia nepredala XML dokladu/úlohy na vykonanie. XML je prázdne.");

                XmlTask xmlTask = new XmlTask() { ShowProgress = true, IsAsync = false, Xml = xml };
                SendSync(xmlTask);
            }
            catch (Exception ex)
            {
                ThrowEx(ex, false);
                AnswerCollection ac = new AnswerCollection();
                System.Diagnostics.TraceEventType eventType = System.Diagnostics.TraceEventType.Error;
                // A MessageException carries its own event type for the answer; other exceptions
                // are reported as Error.
                if (ex is MessageException)
                    eventType = (ex as MessageException).EventTypeApp;

                ac.Add(new odpoved("", 0, eventType, ex.Message));
                Answer = ac.GetString(null);
            }
        }

        /// <summary>
        /// True from the start to the end of SendSync(XmlTask). While it is set,
        /// ProgressEventsAreRequested reads false, and neither InnerProgressStop(true) nor the
        /// worker's final step closes the progress form.
        /// </summary>
        private static bool syncXmlTaskIsProcessing
        {
            get
            {
                return Catch(()=>ClientStorage.GetItem(string.Format("{0}.{1}", nameof(EmbeddedCash), "syncXmlTaskIsProcessing"), () => false));
            }
            set
            {
                Catch(()=>ClientStorage.SetItem(string.Format("{0}.{1}", nameof(EmbeddedCash), "syncXmlTaskIsProcessing"), value));
            }
        }

        /// <summary>
        /// Runs one task on the caller's thread. It takes over the progress form and waits until
        /// the worker has finished earlier async tasks. It then sends the XML and stores the answer
        /// text in Answer. The finally stops the form and wakes the worker; errors end up in
        /// Answer, as in the public overload.
        /// </summary>
        private void SendSync(XmlTask xmlTask)
        {
            // The flag is set under progressLock so an async InnerProgressStop or the worker's
            // final close cannot test it and close the form halfway through the change.
            ProgressEventsAreRequested = false;
            lock (progressLock)
                syncXmlTaskIsProcessing = true;

            try
            {
                try
                {
                    Tools.Windows.Forms.InnerProgress2.Progress.FormStartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                    
                    // Started as a sync start, so forwarding stays off and the host gets no
                    // progress events for this task.
                    InnerProgressStart(true, xmlTask, false);
                    // Range 100: values 3 and 4 mark the start, the inner range 10 to 90 covers
                    // the send, and 95 marks the end.
                    Tools.Windows.Forms.InnerProgress2.Progress.ProgressSet(100, "Čakanie na predchádzajúce úlohy...");
                    // Can throw a MessageException on timeout; the outer catch turns that into an
                    // error in Answer.
                    WaitForAsyncTasks();
                    Tools.Windows.Forms.InnerProgress2.Progress.ProgressValue = 3;
                    Tools.Windows.Forms.InnerProgress2.Progress.ProgressText = "Vykonávanie úlohy...";
                    Tools.Windows.Forms.InnerProgress2.Progress.ProgressValue = 4;
                    if (GlobalGalviren.IsDebugMode)
                        GlobalGalviren.ServerManager.LogAction(DateTime.Now.ToString(F) + "Začiatok synchrónnej úlohy.");
                    Tools.Windows.Forms.InnerProgress2.Progress.InnerProgressStart(10, 90, "Posielanie účtenky");
                    try
                    {
                        System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
                        sw.Start();
                        Answer = "";
                        Galviren.Classes.ProcessingData.AnswerCollection ac = new Galviren.Classes.ProcessingData.AnswerCollection();
                        // Answer is built from the returned bill's answer collection. When that
                        // collection is null, Answer stays "" as set above.
                        Galviren.Bill bil = GlobalGalviren.ServerManager.SendXml(xmlTask);
                        
                        ac = bil.ReturnedAnswerCollection;
                        if (ac != null)
                        {
                            Answer = ac.GetString(bil);
                        }
                        if (GlobalGalviren.IsDebugMode)
                            GlobalGalviren.ServerManager.LogAction(Answer);
                        sw.Stop();
                        if (GlobalGalviren.IsDebugMode)
                            GlobalGalviren.ServerManager.LogAction(DateTime.Now.ToString(F) + "Trvanie synchrónnej úlohy: " + sw.Elapsed.ToString());
                    }
                    finally
                    {
                        Tools.Windows.Forms.InnerProgress2.Progress.InnerProgressStop();
                    }
                    Tools.Windows.Forms.InnerProgress2.Progress.ProgressValue = 95;
                    if (GlobalGalviren.IsDebugMode)
                        GlobalGalviren.ServerManager.LogAction(DateTime.Now.ToString(F) + "Koniec synchrónnej úlohy.");
                }
                finally
                {
                    InnerProgressStop(false);
                    // Wakes the worker for tasks that were queued while this one held the form.
                    ars.Set();
                }
            }
            catch (Exception ex)
            {
                ThrowEx(ex, false);
                AnswerCollection ac = new AnswerCollection();
                System.Diagnostics.TraceEventType eventType = System.Diagnostics.TraceEventType.Error;
                if (ex is MessageException)
                    eventType = (ex as MessageException).EventTypeApp;

                ac.Add(new odpoved("", 0, eventType, ex.Message));
                Answer = ac.GetString(null);
            }
            finally
            {
                // Cleared last, after the catch, so the flag also drops when the task failed.
                syncXmlTaskIsProcessing = false;
            }
        }

        private static void WaitForAsyncTasks()
        {
            WaitForAsyncTasks(null);
        }

        /// <summary>
        /// Blocks until the worker has finished queued tasks, polling every 100 ms. The timeout
        /// restarts each time the queue count changes, so only a stall throws. The limit is
        /// maxWaitSeconds compared as milliseconds or, when that is null,
        /// GetMaxWaitingTimeForCurrentStack for the tasks still queued.
        /// </summary>
        private static void WaitForAsyncTasks(int? maxWaitSeconds)
        {
            if (InitializedThread && (threadIsExecuting || Xmls.Count > 0))
            {
                Tools.Windows.Forms.InnerProgress2.Progress.ProgressText = string.Format("Čakanie na predchádzajúce úlohy: {0}...", Xmls.Count);
                if ((Xmls.Count > 0))
                {
                    // Ends when the worker starts (threadIsExecuting true) or the queue empties.
                    // Each pass signals again, in case an earlier signal was consumed or reset by
                    // the worker.
                    while (!threadIsExecuting && Xmls.Count > 0)
                    {
                        ars.Set();
                        Thread.Sleep(100);
                    }
                }
                breakThread = true;

                DateTime startWaiting = DateTime.Now;
                // Starting value that differs from the queue count unless exactly 9999 tasks wait,
                // so the first pass sets startWaiting and the limit.
                int countXmls = 9999;
                int waitingTime = 40000;
                while (threadIsExecuting)
                {
                    if (countXmls != Xmls.Count)
                    {
                        Tools.Windows.Forms.InnerProgress2.Progress.ProgressText = string.Format("Čakanie na predchádzajúce úlohy: {0}...", Xmls.Count);
                        countXmls = Xmls.Count;
                        startWaiting = DateTime.Now;

                        // Example: with two tasks left, of 3 and 1 items, and the 40000 base, the
                        // limit is 40000 + 3*1500 + 40000 = 84500 ms. When one task finishes the
                        // count changes, the clock restarts, and the limit is recomputed for the
                        // remaining task.
                        waitingTime = maxWaitSeconds ?? GetMaxWaitingTimeForCurrentStack();
                    }
                    Thread.Sleep(100);
                    if ((DateTime.Now - startWaiting).TotalMilliseconds > waitingTime)
                    {
                        // Thrown to the caller: SendSync, Config, or Initialize, which then queues
                        // itself. The extra arguments carry the limit and the task count.
                        throw new MessageException(
                            "Ovladač tlače stále vykonáva predchádzajúce úlohy. Počkajte prosím a skúste vykonať operáciu opäť. Ak budú problémy pretrvávať, prosím reštartujte aplikáciu.", 
                            "waitingTime="+waitingTime, 
                            "tasks="+Xmls.Count
                        );
                    }
                }
            }
        }

        /// <summary>
        /// Total time in milliseconds to allow for the current queue. The per-task base is 40000,
        /// overridden first by the debug parameter and then by the config's per-task value when
        /// set. Each queued task adds the base, and a bill with more than one item adds 1500 per
        /// item: 3 items add 40000 + 4500. A task whose bill cannot be read adds only the base.
        /// </summary>
        private static int GetMaxWaitingTimeForCurrentStack()
        {   
            int maxWait = 40000;
            try
            {
                try
                {
                    // A missing debug parameter yields null and so the 40000 default.
                    maxWait = GlobalGalviren.DebugModeParams.GetValueInt("DefaultMaxWaitingTimeForEmbeddedStack") ?? 40000;
                    if (!GlobalGalviren.ConfigIsNull && GlobalGalviren.Config.Embedded != null)
                    {
                        if(GlobalGalviren.Config.Embedded.DefaultPerTaskMaxWaitingMillisecons != null)
                        {
                            maxWait = GlobalGalviren.Config.Embedded.DefaultPerTaskMaxWaitingMillisecons ?? maxWait;
                        }
                    }
                }
                catch(Exception ex)
                {
                    maxWait = 40000;
                    GlobalGalviren.HandleException(ex);
                }

                // The queue is copied under xmlsLock so the worker can remove tasks while the sum
                // is built.
                List<EmbeddedXmlTask> xmlsTemp = new List<EmbeddedXmlTask>();
                lock (xmlsLock)
                {
                    xmlsTemp.AddRange(Xmls);
                }

                int maxWaitTotal = 0;
                foreach (var xml in xmlsTemp)
                {
                    maxWaitTotal += maxWait;
                    try
                    {
                        if (xml.XmlTask.Bill.BillItems.Count > 1)
                        {
                            maxWaitTotal += (xml.XmlTask.Bill.BillItems.Count * 1500);
                        }
                    }
                    catch(Exception ex)
                    {
                        GlobalGalviren.HandleException(ex);    
                    }
                }

                return maxWaitTotal;
            }
            catch (Exception ex)
            {
                GlobalGalviren.HandleException(ex);
            }
            // Reached only when the calculation above failed: the base times the queue length,
            // with at least one base.
            int count = Xmls.Count;
            if (count == 0){
                count = 1;
            }
            return maxWait * count;
        }

        /// <summary>
        /// Sends a task marked async directly on the calling thread, bypassing the queue and the
        /// worker.
        /// </summary>
        internal void SendAsyncTest(string xml)
        {
            try
            {
                Galviren.Classes.ProcessingData.XmlTask xmlTask = new Galviren.Classes.ProcessingData.XmlTask() { Xml = xml, IsAsync = true };
                Galviren.Classes.ProcessingData.AnswerCollection ac = new Galviren.Classes.ProcessingData.AnswerCollection();
                Galviren.Bill bil = GlobalGalviren.ServerManager.SendXml(xmlTask);
                ac = bil.ReturnedAnswerCollection;
            }
            catch (Exception ex)
            {
                ThrowEx(ex);
            }
        }

        /// <summary>
        /// COM entry that wraps the XML in an async task. The per-task showProgress decides whether
        /// the worker shows the form for it.
        /// </summary>
        public void SendAsync(string xml, bool showProgress)
        {
            XmlTask xmlTask = new XmlTask() { Xml = xml, IsAsync = true, ShowProgress = showProgress };
            SendAsync(xmlTask);
        }

        /// <summary>
        /// Hidden from COM. It queues the task together with this instance, so the worker raises
        /// progress and answer events on the instance that submitted it, then signals the worker.
        /// It returns without waiting.
        /// </summary>
        [ComVisible(false)]
        public void SendAsync(XmlTask xmlTask)
        {
            try
            {
                if (GlobalGalviren.IsDebugMode)
                    GlobalGalviren.ServerManager.LogAction(DateTime.Now.ToString(F) + "Pridanie asynchrónnej úlohy.");

                lock (xmlsLock)
                {
                    Xmls.Add(new EmbeddedXmlTask() { XmlTask = xmlTask, EmbeddedCash = this });
                }
                ars.Set();
            }
            catch (Exception ex)
            {
                ThrowEx(ex);
            }
        }

        /// <summary>
        /// Applies a config change once the queue has drained. It returns the config string
        /// produced by ChangeSettings, or the input unchanged when ChangeSettings returns null. On
        /// error the exception is stored and rethrown through ThrowEx.
        /// </summary>
        public string Config(string xmlConfig)
        {
            try
            {
                GlobalGalviren.Embedded = true;
                WaitForAsyncTasks();
                ConfigDriver cd = GlobalGalviren.ServerManager.ChangeSettings(null, xmlConfig);
                if (cd == null)
                    return xmlConfig;
                else
                    return cd.EmbeddedStrConfig;
            }
            catch (Exception ex)
            {
                ThrowEx(ex);
                return "";
            }
        }

        /// <summary>
        /// Body of the single worker thread. Each round waits on ars, then handles the head of Xmls
        /// until the queue is empty, removing each task after it runs. Answers and deferred
        /// progress stops collect in AsyncAnswers and are delivered only when no task is queued, so
        /// host handlers do not run between the tasks of a batch. The loop never exits on its own.
        /// </summary>
        private static void SendXML()
        {
            try
            {
                while (true)
                {
                    bool worked = false;
                    try
                    {
                        ars.WaitOne();
                        // Stays 0: the head of the queue is handled, and the finally below removes
                        // that same index.
                        int i = 0;
                        try
                        {
                            threadIsExecuting = true;

                            AnswerCollection ac = new AnswerCollection();
                            // Count is read without the lock, so tasks added by SendAsync during
                            // the batch are handled in the same batch.
                            while (Xmls.Count > 0)
                            {
                                worked = true;
                                EmbeddedXmlTask ECtask = null;
                                EmbeddedXmlTask ECtaskNext = null;
                                lock (xmlsLock)
                                {
                                    ECtask = Xmls[i];
                                    if (Xmls.Count > i + 1)
                                        ECtaskNext = Xmls[i + 1];
                                }
                                XmlTask xmlTask = ECtask.XmlTask;
                                // Display merging. When this task and the next each hold exactly
                                // one command and no items, and both commands are display
                                // commands, this one is dropped without running. Only the last of
                                // a run of display updates is sent: three queued DisplayShowText
                                // tasks run just the third.
                                if (ECtaskNext != null)
                                {
                                    try
                                    {
                                        if (ECtask.XmlTask.Bill.BillItems.Count == 0 && ECtask.XmlTask.Bill.Commands.Count == 1 && ECtaskNext.XmlTask.Bill.BillItems.Count == 0 && ECtaskNext.XmlTask.Bill.Commands.Count == 1)
                                        {
                                            Command com1 = ECtask.XmlTask.Bill.Commands[0].Command;
                                            Command com2 = ECtaskNext.XmlTask.Bill.Commands[0].Command;
                                            if ((com1 == Command.DisplayRunDemo || com1 == Command.DisplayClear || com1 == Command.DisplayShowText || com1 == Command.DisplayTotal || com1 == Command.DisplaySaleItem) &&
                                                (com2 == Command.DisplayRunDemo || com2 == Command.DisplayClear || com2 == Command.DisplayShowText || com2 == Command.DisplayTotal || com2 == Command.DisplaySaleItem))
                                            {
                                                if (GlobalGalviren.IsDebugMode)
                                                    GlobalGalviren.ServerManager.LogAction("Úloha preskočená - zobrazenie na displej je aj ďalšia.");
                                                lock (xmlsLock)
                                                {
                                                    Xmls.RemoveAt(i);
                                                }
                                                // The task was already removed under the lock, and
                                                // continue skips the removal in the finally further
                                                // down.
                                                continue;
                                            }
                                        }
                                    }
                                    catch(Exception ex)
                                    {
                                        // A task whose bill or commands cannot be read fails this
                                        // check and is then simply run.
                                        GlobalGalviren.HandleException(ex);
                                    }
                                    
                                }
                                EmbeddedCash ec = ECtask.EmbeddedCash;
                                try
                                {
                                    Bill bil = null;
                                    try
                                    {
                                        // Per-task progress: the form starts without activation as
                                        // an async start, and after a 100 ms pause the host window
                                        // is brought to the front when a handle is set.
                                        if (xmlTask.ShowProgress)
                                        {
                                            ec.InnerProgressStart(false, xmlTask, true);
                                            Thread.Sleep(100);
                                            if (intPtr.ToInt64() != 0)
                                                try { SetForegroundWindow(intPtr); } catch (Exception) { }
                                        }
                                        System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
                                        if (GlobalGalviren.IsDebugMode)
                                            GlobalGalviren.ServerManager.LogAction(DateTime.Now.ToString(F) + "Začiatok asynchrónnej úlohy.");
                                        Galviren.Classes.ProcessingData.AnswerCollection ac2 = new Galviren.Classes.ProcessingData.AnswerCollection();
                                        // A replayed Initialize, queued by Initialize after a wait
                                        // timeout, runs here with sync false, so it does not wait
                                        // on the queue it is itself part of.
                                        if (xmlTask != null && !string.IsNullOrEmpty(xmlTask.Xml) && xmlTask.Xml.StartsWith("Initialize"))
                                        {
                                            string cnf = xmlTask.Xml.Remove(0, "Initialize".Length + 1);
                                            ec.Initialize(cnf, false);
                                        }
                                        else
                                        {
                                            bil = GlobalGalviren.ServerManager.SendXml(xmlTask);
                                            ac2 = bil.ReturnedAnswerCollection;

                                            if (ac2 != null)
                                            {
                                                ac.AddRange(ac2);
                                            }
                                            // The answer is queued, not raised here. That happens
                                            // only when the bill asks for an answer, the
                                            // submitting instance has a handler, the task is async
                                            // and the collection is not empty.
                                            if (bil != null && bil.RerutnAnswer && ec.AsyncAnswerEvent != null && xmlTask.IsAsync)
                                            {
                                                try
                                                {
                                                    if (bil.ReturnedAnswerCollection != null && bil.ReturnedAnswerCollection.Count > 0)
                                                    {
                                                        string answer = bil.ReturnedAnswerCollection.GetString(bil);
                                                        AsyncAnswers.Enqueue(new AsyncAnswer() { Answer = answer, GivenTask = xmlTask.Xml, DocumentIdent = bil.DocumentIdent, EmbeddedTask = ECtask, AnswerType = AsyncAnswerType.AsyncAnswerEvent });
                                                    }
                                                }
                                                catch (Exception ex) 
                                                {
                                                    GlobalGalviren.HandleException(ex);
                                                }
                                            }
                                        }
                                        if (GlobalGalviren.IsDebugMode)
                                            GlobalGalviren.ServerManager.LogAction(DateTime.Now.ToString(F) + string.Format("Koniec asynchrónnej úlohy ({0}s)", sw.Elapsed.TotalSeconds));
                                    }
                                    catch (Exception ex)
                                    {
                                        GlobalGalviren.HandleException(ex);
                                        // On failure with no bill from the send, the task's own
                                        // bill gets a one-item answer holding the error message.
                                        // The host thus still gets an answer event when that bill
                                        // asks for one; errors here are only logged.
                                        if (ec.AsyncAnswerEvent != null && xmlTask.IsAsync)
                                        {
                                            try
                                            {
                                                if (bil == null)
                                                {
                                                    bil = xmlTask.Bill;
                                                    bil.ReturnedAnswerCollection = new AnswerCollection();
                                                    bil.ReturnedAnswerCollection.Add(new odpoved(xmlTask.Command ?? 0, ex.Message));
                                                }
                                                if (bil != null && bil.RerutnAnswer && bil.ReturnedAnswerCollection != null && bil.ReturnedAnswerCollection.Count > 0)
                                                {
                                                    string answer = bil.ReturnedAnswerCollection.GetString(bil);
                                                    AsyncAnswers.Enqueue(new AsyncAnswer() { Answer = answer, GivenTask = xmlTask.Xml, DocumentIdent = bil.DocumentIdent, EmbeddedTask = ECtask, AnswerType = AsyncAnswerType.AsyncAnswerEvent });
                                                }
                                            }
                                            catch (Exception ex2) 
                                            {
                                                GlobalGalviren.HandleException(ex2);
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        if (GlobalGalviren.IsDebugMode)
                                            GlobalGalviren.ServerManager.LogAction("Finally after send xml.");
                                        // The form is stopped now only when forwarding is still on
                                        // and no answer is waiting. Otherwise a ProgressStop entry
                                        // is queued behind the answers, so the host gets its
                                        // answer event before the stop notice.
                                        if (xmlTask.ShowProgress)
                                        {
                                            if (ec.ProgressEventsAreRequested && AsyncAnswers.Count == 0)
                                            {
                                                if (GlobalGalviren.IsDebugMode)
                                                    GlobalGalviren.ServerManager.LogAction("FoxPro - stop progress");
                                                ec.InnerProgressStop(true);
                                            }
                                            else {
                                                // Forwarding is turned off now; the queued entry
                                                // calls InnerProgressStop(true) during delivery.
                                                ec.ProgressEventsAreRequested = false;
                                                AsyncAnswers.Enqueue(new AsyncAnswer() { AnswerType = AsyncAnswerType.ProgressStop, EmbeddedTask = ECtask });
                                            }
                                        }
                                    }

                                }
                                catch (Exception ex)
                                {
                                    GlobalGalviren.HandleException(ex);
                                    // Errors outside the send, for example from progress handling,
                                    // are shown in a modal dialog when both the task and the
                                    // instance show progress. ShowDialog blocks the worker until
                                    // it is closed.
                                    if (xmlTask.ShowProgress && ec.ShowProgress)
                                    {
                                        Thread.Sleep(100);
                                        new ShowForm(ex.Message) { ShowInTaskbar = false, Size = new System.Drawing.Size(0, 0) }.ShowDialog();
                                    }
                                }
                                finally
                                {
                                    // Removes the handled head under the lock whether the task
                                    // succeeded or not, so a failing task is not run again.
                                    lock (xmlsLock)
                                    {
                                        Xmls.RemoveAt(i);
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // Cleared in the finally so WaitForAsyncTasks stops waiting even when
                            // the batch ended with an exception.
                            threadIsExecuting = false;
                            breakThread = false;
                            // Signals that arrived during the batch are discarded. If tasks
                            // were queued after the batch ended, the signal is raised again.
                            ars.Reset();
                            if (Xmls.Count > 0)
                                ars.Set();
                        }
                        // Delivery phase, which runs only while no task is queued. If a task
                        // arrives, the remaining entries stay in AsyncAnswers for a later round.
                        // Handlers are invoked synchronously on this thread, in queue order.
                        while (Xmls.Count == 0 && AsyncAnswers.Count > 0)
                        {
                            try
                            {
                                AsyncAnswer aa = AsyncAnswers.Dequeue();
                                switch (aa.AnswerType)
                                {
                                    case AsyncAnswerType.AsyncAnswerEvent:
                                        if (GlobalGalviren.IsDebugMode)
                                            GlobalGalviren.ServerManager.LogAction(aa.Answer);
                                        if (GlobalGalviren.IsDebugMode)
                                            GlobalGalviren.ServerManager.LogAction("Volanie Event FoxPro");
                                        // Raised on the instance that submitted the task. An
                                        // exception from the host handler is logged, and delivery
                                        // goes on with the next entry.
                                        aa.EmbeddedTask.EmbeddedCash.AsyncAnswerEvent(aa.DocumentIdent, aa.GivenTask, aa.Answer);
                                        break;
                                    case AsyncAnswerType.ProgressStop:
                                        if (GlobalGalviren.IsDebugMode)
                                            GlobalGalviren.ServerManager.LogAction("Fox - stop progress");
                                        aa.EmbeddedTask.EmbeddedCash.InnerProgressStop(true);
                                        break;
                                }


                            }
                            catch (Exception ex)
                            {
                                GlobalGalviren.HandleException(ex);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors of a whole round are logged without rethrowing, so the loop keeps
                        // serving later tasks.
                        ThrowExSt(ex, false);
                    }
                    finally
                    {
                        // A synchronous task owns the shared progress form while it runs, so the
                        // worker closes the form only after tasks of its own and when no
                        // synchronous task is in progress (an empty wake-up leaves the form alone).
                        lock (progressLock)
                        if (worked && !syncXmlTaskIsProcessing)
                        {
                            try
                            {
                                Tools.Windows.Forms.InnerProgress2.Progress.ProgressText = "Ukončenie...";
                                Tools.Windows.Forms.InnerProgress2.Progress.StopProgress();
                            }
                            catch (Exception ex)
                            {
                                GlobalGalviren.HandleException(ex);
                            }
                        }
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                // Only an exception escaping the loop itself gets here; ThrowExSt stores it and
                // rethrows it out of the thread method.
                ThrowExSt(ex);
            }
        }

        /// <summary>
        /// Entry in AsyncAnswers: either an answer to raise through AsyncAnswerEvent or a deferred
        /// progress stop, tied to the task and so to the instance that submitted it.
        /// </summary>
        [ComVisible(false)]
        private class AsyncAnswer
        {
            public EmbeddedXmlTask EmbeddedTask { get; set; }
            public string DocumentIdent { get; set; }
            public string Answer { get; set; }
            public string GivenTask { get; set; }
            public AsyncAnswerType AnswerType { get; set; }
        }
        /// <summary>
        /// Kinds of AsyncAnswers entries handled by the delivery switch in SendXML.
        /// </summary>
        private enum AsyncAnswerType
        {
            AsyncAnswerEvent = 0,
            ProgressStop = 2
        }

        /// <summary>
        /// Queue read and written only by SendXML, so only the worker thread touches it.
        /// </summary>
        [ComVisible(false)]
        static Queue<AsyncAnswer> AsyncAnswers
        {
            get
            {
                return Catch(()=>ClientStorage.GetItem(string.Format("{0}.{1}", nameof(EmbeddedCash), "AsyncAnswers"), () => new Queue<AsyncAnswer>()));
            }
            set
            {
                Catch(()=>ClientStorage.SetItem(string.Format("{0}.{1}", nameof(EmbeddedCash), "AsyncAnswers"), value));
            }
        }
        #region Error Handling
        /// <summary>
        /// Stores the error in CashException and always throws it.
        /// </summary>
        private void ThrowEx(Exception ex)
        {
            ThrowEx(ex, true);
        }

        /// <summary>
        /// Any error also stops progress, as an async stop, so the form is not left open. The error
        /// is stored in CashException, so the host can read it after the call; with throwEx it is
        /// also thrown.
        /// </summary>
        private void ThrowEx(Exception ex, bool throwEx)
        {
            if (GlobalGalviren.IsDebugMode)
                GlobalGalviren.ServerManager.LogAction(ex.Message);
            GlobalGalviren.HandleException(ex);

            this.InnerProgressStop(true);

            this.CashException = new CashException(ex);
            if (throwEx)
            {
                throw this.CashException;
            }
        }

        private static void ThrowExSt(Exception ex)
        {
            ThrowExSt(ex, true);
        }

        /// <summary>
        /// Static variant for code without an instance. It logs the error but does not stop
        /// progress. It stores the error in CashExceptionStatic only when throwing, so a
        /// non-throwing call leaves the last stored error unchanged.
        /// </summary>
        private static void ThrowExSt(Exception ex, bool throwEx)
        {
            if (GlobalGalviren.IsDebugMode)
                GlobalGalviren.ServerManager.LogAction(ex.Message);
            GlobalGalviren.HandleException(ex);

            if (throwEx)
            {
                CashExceptionStatic = new CashException(ex);
                throw CashExceptionStatic;
            }
        }
        #endregion
        #endregion
    }
}
