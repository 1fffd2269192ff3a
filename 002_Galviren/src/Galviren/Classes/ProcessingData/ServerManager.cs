using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Galviren.Classes.Config;
using Galviren.Classes.Device.ServerService;
using Galviren.Core;
using Galviren.Forms.Security;
using Galviren.Forms2;
using Galviren.Properties;

namespace Galviren.Classes.ProcessingData
{
    /// <summary>
    /// Owns the listening servers (file, TCP/IP, cloud, Pom), the queue of received tasks, and
    /// runs a task on its OutputDevice. Keeps the action log in memory and, when enabled, in
    /// daily files in the user's temp folder "POSManager{country}".
    /// </summary>
    [ComVisible(false)]
    public class ServerManager
    {
        public delegate void StartSaleEventHandler(Bill bill);
        public delegate void EndSaleEventHandler(Bill bill);
        public delegate void ErrorSaleEventHandler(Bill bill, string message);

        public event StartSaleEventHandler StartSale;
        public event EndSaleEventHandler EndSale;
        public event ErrorSaleEventHandler ErrorSale;
        /// <summary>
        /// Raised with each line LogAction adds to LogLines.
        /// </summary>
        public event Action<string> ActionLogged;

        public const int MaxLogLines = 1000;

        private readonly List<string> logLines = new List<string>();
        private readonly object logFileLock = new object();
        private List<IListeningServer> servers;
        private string certificatesFullPath;

        public JobQueue JobQueue { get; } = new JobQueue();

        #region Servers

        public IEnumerable<IListeningServer> AllServers
        {
            get
            {
                return servers ?? (servers = new List<IListeningServer> { new FileServer(), new WCFServer(), new MessagingServer(), new PomServer() });
            }
        }

        /// <summary>
        /// Starts each server switched on in the config and stops the others.
        /// </summary>
        public odpoved StartServer()
        {
            if (InvokeRequired)
                return (odpoved)GlobalGalviren.ParentForm.Invoke(new Func<odpoved>(StartServer));

            foreach (IListeningServer server in AllServers)
            {
                try
                {
                    if (server.IsActive)
                        server.StartLisening();
                    else if (server.IsLisening)
                        server.StopLisening();
                }
                catch (Exception ex)
                {
                    server.ServerState.HandleException(ex, false);
                }
            }

            bool anyActive = AllServers.Any(x => x.IsActive);
            // Logged as the main list shows the servers: from their states, not from the config.
            bool anyRunning = AllServers.Any(x => x.IsActive && x.ServerState.ServerIsRunning);
            string message = anyRunning ? Resources.ServerStarted : Resources.ServerStopped;
            LogAction(message);
            return new odpoved(Command.ServerStart, message, anyActive ? TraceEventType.Information : TraceEventType.Warning);
        }

        public odpoved StopServer()
        {
            if (InvokeRequired)
                return (odpoved)GlobalGalviren.ParentForm.Invoke(new Func<odpoved>(StopServer));

            foreach (IListeningServer server in AllServers)
            {
                try
                {
                    server.StopLisening();
                }
                catch (Exception ex)
                {
                    server.ServerState.HandleException(ex, false);
                }
            }

            LogAction(Resources.ServerStopped);
            return new odpoved(Command.ServerStop, Resources.ServerStopped, TraceEventType.Information);
        }

        /// <summary>
        /// The file server's timer and watcher belong to the main form's thread, so starting and
        /// stopping from a network or watcher thread is passed to it.
        /// </summary>
        private static bool InvokeRequired
        {
            get
            {
                Form form = GlobalGalviren.ParentForm;
                return form != null && form.IsHandleCreated && !form.IsDisposed && form.InvokeRequired;
            }
        }

        /// <summary>
        /// Applies a changed config: the servers and the output devices are rebuilt for it.
        /// loadFromFile first reads the config again; restartServers starts the servers the new
        /// config switches on.
        /// </summary>
        public void LoadNewConfig(bool loadFromFile, bool restartServers)
        {
            if (servers != null)
            {
                StopServer();
                foreach (IListeningServer server in servers)
                {
                    try
                    {
                        server.Dispose();
                    }
                    catch (Exception ex)
                    {
                        GlobalGalviren.HandleException(ex, false);
                    }
                }
                servers = null;
            }

            GlobalGalviren.DisposeOutputDevices();
            if (loadFromFile)
                GlobalGalviren.Config = ConfigDriver.Load(false, GlobalGalviren.Config.EmbeddedStrConfig);
            LogAction(string.Format("Načítanie nastavení, zariadení: {0}", GlobalGalviren.OutputDevices.Count()));

            if (restartServers)
                StartServer();
        }

        /// <summary>
        /// Opens the settings dialog for the given config XML behind the admin password. Returns
        /// the saved config (XML in EmbeddedStrConfig when embedded), or null when nothing was
        /// saved.
        /// </summary>
        public ConfigDriver ChangeSettings(IWin32Window owner, string xmlConfig)
        {
            using (frmConfig2 frm = new frmConfig2(xmlConfig))
            {
                if (!CheckPassword(frm.Config.AdminPassword, owner))
                    return null;
                // No requests are served while the dialog is open, as it says; the servers start
                // again when it closes, saved or not.
                if (!GlobalGalviren.Embedded)
                    LoadNewConfig(false, false);
                if (frm.ShowDialog(owner) != DialogResult.OK)
                {
                    if (!GlobalGalviren.Embedded)
                        StartServer();
                    return null;
                }

                GlobalGalviren.Config = frm.Config;
                LoadNewConfig(false, !GlobalGalviren.Embedded);
                return frm.Config;
            }
        }

        /// <summary>
        /// Asks for the user password before a user function; true when none is set.
        /// </summary>
        public bool CheckUser()
        {
            return CheckPassword(GlobalGalviren.Config.UserPassword, GlobalGalviren.ParentForm);
        }

        private static bool CheckPassword(string passwordHash, IWin32Window owner)
        {
            if (string.IsNullOrEmpty(passwordHash) || passwordHash == frmCheckPassword.clsPassword.EmptyPass)
                return true;
            using (frmCheckPassword frm = new frmCheckPassword(passwordHash, true))
                return frm.ShowDialog(owner) == DialogResult.OK;
        }

        #endregion

        #region Tasks

        public string WorkingFolder
        {
            get { return GlobalGalviren.Config.WorkingFolderPath; }
        }

        public string SuccessfulFolder
        {
            get { return GlobalGalviren.Config.SuccessfulFolderPath; }
        }

        public string FailedFolder
        {
            get { return GlobalGalviren.Config.FailedFolderPath; }
        }

        public string CertificatesFullPath
        {
            get { return certificatesFullPath ?? (certificatesFullPath = GlobalGalviren.GetFilePath("Certificates")); }
            set { certificatesFullPath = value; }
        }

        /// <summary>
        /// Runs the task's bill (items: a sale; otherwise its commands) on the device its
        /// DeviceInfo names, or forwards the whole task when that device is a POS server client.
        /// Failures become answers in the returned bill's ReturnedAnswerCollection.
        /// </summary>
        public Bill SendXml(XmlTask xmlTask)
        {
            Bill bill = xmlTask.Bill;
            if (bill == null)
                throw new MessageException(Resources.NullableBill);

            QueuedItem<XmlTask> item = JobQueue.Find(xmlTask.Guid) ?? new QueuedItem<XmlTask>(xmlTask, xmlTask.Guid) { Enqueued = DateTime.Now };
            QueuedItem<XmlTask> previousItem = JobQueue.ActiveItem;
            item.Started = DateTime.Now;
            JobQueue.ActiveItem = item;

            bool isSale = bill.BillItems != null && bill.BillItems.Count > 0;
            OutputDevice od = null;
            try
            {
                if (item.JobStatusAction != null)
                    item.JobStatusAction(xmlTask, false);

                if (isSale)
                    LogBill(bill.OriginalXml ?? xmlTask.Xml);
                else
                    LogCommands(bill.OriginalXml ?? xmlTask.Xml);
                LogAction(string.Format("Začiatok úlohy {0} ({1})", xmlTask.Guid, xmlTask.SourceServerType));
                OnStartSale(bill);

                Stopwatch sw = Stopwatch.StartNew();
                od = GlobalGalviren.GetOutputDeviceByCode(bill.DeviceInfo, true, bill);
                bool success = true;
                if (od.ConfigDevice.DeviceType == DeviceType.POSServerClient)
                    success = Forward(od, bill);
                else if (isSale)
                    od.SendBill(bill, out success, xmlTask.SourceServerType);
                else if (bill.Commands != null && bill.Commands.Count > 0)
                    od.ExecuteCommands(bill, false, false, xmlTask.SourceServerType);

                LogAction(string.Format("Koniec úlohy {0} ({1}s)", xmlTask.Guid, sw.Elapsed.TotalSeconds));
                if (success)
                    OnEndSale(bill);
                else
                    OnErrorSale(bill, od.DeviceState.EventText);
            }
            catch (Exception ex)
            {
                GlobalGalviren.HandleException(ex, false);
                bill.ReturnedAnswerCollection.Add(new odpoved(xmlTask.Command ?? Command.None, ex.Message));
                OnErrorSale(bill, ex.Message);
            }
            finally
            {
                item.Finished = DateTime.Now;
                item.Answered = true;
                JobQueue.ActiveItem = previousItem;
            }
            return bill;
        }

        /// <summary>
        /// Runs the task (sale and commands) on the remote POS server's device; its answers go into
        /// the bill.
        /// </summary>
        private bool Forward(OutputDevice od, Bill bill)
        {
            if (od.OutputDriver == null)
                od.CreateDevice();
            return ((POSServerDevice)od.OutputDriver).SendXml(bill, true);
        }

        public string GetCmdText(Command command)
        {
            return GetCmdTextS(command);
        }

        /// <summary>
        /// The command's token (CommandAttribute.Ident), as written in bills and answers; empty
        /// for a command without one.
        /// </summary>
        public static string GetCmdTextS(Command command)
        {
            CommandAttribute att = GlobalGalviren.GetAtt<CommandAttribute>(command);
            return att == null ? "" : att.Ident;
        }

        public void OnStartSale(Bill bill)
        {
            if (StartSale != null)
                StartSale(bill);
        }

        public void OnEndSale(Bill bill)
        {
            if (EndSale != null)
                EndSale(bill);
        }

        public void OnErrorSale(Bill bill, string message)
        {
            LogAction(message);
            if (ErrorSale != null)
                ErrorSale(bill, message);
        }

        #endregion

        #region Log

        /// <summary>
        /// The last MaxLogLines lines logged since the start, oldest first.
        /// </summary>
        public string[] LogLines
        {
            get { lock (logLines) return logLines.ToArray(); }
        }

        public string LogFolder
        {
            get { return Path.Combine(Path.GetTempPath(), "POSManager" + Country.CodeForPaths); }
        }

        private static bool LogEnabled
        {
            get { return !GlobalGalviren.ConfigIsNull && (GlobalGalviren.Embedded ? GlobalGalviren.Config.Embedded.LogTemp : GlobalGalviren.Config.Log); }
        }

        /// <summary>
        /// Writes the log's start line with the program version.
        /// </summary>
        public void StartLog()
        {
            LogAction(string.Format("{0} {1} - štart", GlobalGalviren.ProductName, GlobalGalviren.GalvirenVersion));
        }

        public void LogAction(string text)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + text;
            lock (logLines)
            {
                logLines.Add(line);
                if (logLines.Count > MaxLogLines)
                    logLines.RemoveAt(0);
            }
            if (LogEnabled)
                WriteLogFile("Log", line + Environment.NewLine);
            if (ActionLogged != null)
                ActionLogged(line);
        }

        /// <summary>
        /// Keeps a received sale bill when bill logging is on.
        /// </summary>
        public void LogBill(string xml)
        {
            if (LogEnabled && (GlobalGalviren.Embedded ? GlobalGalviren.Config.Embedded.LogBills : GlobalGalviren.Config.LogBills))
                WriteLogFile("Bills", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + Environment.NewLine + xml + Environment.NewLine);
        }

        /// <summary>
        /// Keeps a received command task when command logging is on.
        /// </summary>
        public void LogCommands(string xml)
        {
            if (LogEnabled && (GlobalGalviren.Embedded ? GlobalGalviren.Config.Embedded.LogAllCommands : GlobalGalviren.Config.LogAllCommands))
                WriteLogFile("Commands", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + Environment.NewLine + xml + Environment.NewLine);
        }

        /// <summary>
        /// Appends to "{Server|Client}{kind}_yyyy-MM-dd.txt"; a failing write never stops a task.
        /// </summary>
        private void WriteLogFile(string kind, string text)
        {
            try
            {
                lock (logFileLock)
                {
                    Directory.CreateDirectory(LogFolder);
                    string name = string.Format("{0}{1}_{2:yyyy-MM-dd}.txt", GlobalGalviren.Embedded ? "Client" : "Server", kind, DateTime.Now);
                    File.AppendAllText(Path.Combine(LogFolder, name), text, Encoding.UTF8);
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
