/*
 * Watches a working folder for bill files and command files, sends each bill to an output device,
 * then files it away and writes a return file. Scans start either from a FileSystemWatcher, whose
 * counted events are drained through WatcherReise, or from a Windows Forms timer, depending on the
 * FileWatcher setting. Every scan runs under one lock: CheckWorkingFolder picks a bill file,
 * SendBill reads it with ReadFile and ReadBillCommand and hands it to the device, and MoveFile
 * files it. CheckCommandFile then answers command files that have no bill of the same base name.
 * StartLisening and StopLisening switch the scans and the shared ServerState that reports status.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Text;
using System.Diagnostics;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using Tools.GalvirenIO;
using Galviren.Classes.ProcessingData;
using GlobalGalviren = Galviren.Classes.GlobalGalviren;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace Galviren.Classes.Device.ServerService
{
    [ComVisible(false)]
    public class FileServer : IListeningServer
    {
        /// <summary>
        /// True between a successful StartLisening and the next StopLisening; StartLisening uses it
        /// to skip a second start.
        /// </summary>
        private bool watchWorkingDirStarted = false;
        private FileSystemWatcher fileWatcher;
        public Timer tmrReadFile;
        /// <summary>
        /// Number of folder changes still waiting for a scan; watcher events and StartLisening add
        /// to it, and WatcherReise counts it down by one per scan.
        /// </summary>
        private int watcherChangesCount = 0;
        /// <summary>
        /// Serializes CheckWorkingFolder, so timer ticks and watcher callbacks never process the
        /// working folder at the same time.
        /// </summary>
        private object scaningFolderLock = new object();
        private ListeningServerState serverState = null;
        /// <summary>
        /// Set while WatcherReise is draining the change count; a call that comes in meanwhile only
        /// adds to the count and returns, and the running loop picks that change up.
        /// </summary>
        private bool fileWatcherIsRaised = false;
        /// <summary>
        /// Reading ServerState here creates the lazy state object, and the object is linked back to
        /// this server before anything else runs.
        /// </summary>
        public FileServer()
        {
            ServerState.Server = this;

            fileWatcher = new FileSystemWatcher();
            fileWatcher.EnableRaisingEvents = false;
            // The watcher path is set only if the folder exists now; otherwise StartLisening tries
            // again, so a folder created later can still be watched.
            if (Directory.Exists(GlobalGalviren.Config.WorkingFolderPath))
            {
                fileWatcher.Path = GlobalGalviren.Config.WorkingFolderPath;
            }
            fileWatcher.IncludeSubdirectories = false;
            // Changes to file name, size, write, access, creation time and security all raise
            // events, so one file write can produce several events and several scans.
            fileWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.LastAccess | NotifyFilters.CreationTime | NotifyFilters.Security;
            fileWatcher.Changed += new FileSystemEventHandler(fileWatcher_Raised);
            fileWatcher.Created += new System.IO.FileSystemEventHandler(fileWatcher_Raised);
            fileWatcher.Renamed += new RenamedEventHandler(fileWatcher_Renamed);
            fileWatcher.Error += new ErrorEventHandler(fileWatcher_Error);

            // A Windows Forms timer raises Tick on the UI thread; it is used only when the
            // FileWatcher setting is off.
            tmrReadFile = new Timer();
            tmrReadFile.Interval = GlobalGalviren.Config.Interval;
            tmrReadFile.Tick += new EventHandler(TimerTick);
        }

        public bool WatchWorkingDirStarted
        {
            get { return watchWorkingDirStarted; }
            set { watchWorkingDirStarted = value; }
        }

        public int WatcherChangesCount
        {
            get { return watcherChangesCount; }
            set { watcherChangesCount = value; }
        }

        /// <summary>
        /// Created on first read with a stopped, error-level state for the file server, and
        /// subscribed so that every state change is passed to GlobalGalviren.ServerStateChange.
        /// </summary>
        public ListeningServerState ServerState
        {
            get
            {
                if (serverState == null)
                {
                    serverState = new ListeningServerState("Server je zastavený", TraceEventType.Error, false, ListeningServerType.FileServer);
                    serverState.ChangeState += serverState_ChangeState;
                }
                return serverState;
            }
            set
            {
                serverState = value;
            }
        }

        static void serverState_ChangeState(OutputDevice sender, DeviceState4 state)
        {
            GlobalGalviren.ServerStateChange(sender, state);
        }

        /// <summary>
        /// Reports a watcher failure through ServerState without marking it critical (false); the
        /// watcher is not restarted here.
        /// </summary>
        private void fileWatcher_Error(object sender, ErrorEventArgs e)
        {
            try
            {
                Exception ex = e.GetException();
                ServerState.HandleException(ex, false, "Problém pri sledovaní zmien: " + ex.Message);
            }
            catch (Exception ex)
            {
                ServerState.HandleException(ex, false);
            }

        }

        /// <summary>
        /// Only renames that end in the bill, command or .xhlp extension count as a change; any
        /// other rename is ignored.
        /// </summary>
        private void fileWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            try
            {
                string ext = Path.GetExtension(e.FullPath);
                if (ext != BillExtension && ext != CommandExtension && ext != EmptyReiseWatcherExtension)
                {
                    return;
                }

                WatcherChangesCount++;
                WatcherReise();
            }
            catch (Exception ex)
            {
                ServerState.HandleException(ex, false, "Prolém od sledovača zmien (pri zmene názvu): " + ex.Message);
            }
        }

        /// <summary>
        /// Shared by the Changed and Created events; it uses the same extension filter as the
        /// rename handler, so a .xhlp file only wakes a scan and is never processed itself.
        /// </summary>
        private void fileWatcher_Raised(object sender, FileSystemEventArgs e)
        {
            try
            {
                string ext = Path.GetExtension(e.FullPath);
                if (ext != BillExtension && ext != CommandExtension && ext != EmptyReiseWatcherExtension)
                {
                    return;
                }

                WatcherChangesCount++;
                WatcherReise();
            }
            catch (Exception ex)
            {
                ServerState.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Runs one CheckWorkingFolder for each counted change until the count reaches zero. For
        /// example, after three events the count is 3, and three scans follow.
        /// </summary>
        public void WatcherReise()
        {
            if (fileWatcherIsRaised)
            {
                return;
            }
            try
            {
                // The flag is cleared in finally, so an exception thrown by a scan does not leave
                // later calls returning at once.
                fileWatcherIsRaised = true;
                while (WatcherChangesCount > 0)
                {
                    CheckWorkingFolder();
                    WatcherChangesCount--;
                }
            }
            finally
            {
                fileWatcherIsRaised = false;
            }
        }

        /// <summary>
        /// Timer mode scans once per tick, without using the change count.
        /// </summary>
        private void TimerTick(object sender, EventArgs e)
        {
            CheckWorkingFolder();
        }

        /// <summary>
        /// One scan: it finds at most one bill, sends it, files it as failed if sending fails,
        /// clears old return files, and then answers command files.
        /// </summary>
        private void CheckWorkingFolder()
        {
            lock (scaningFolderLock)
            {
                try
                {
                    string billFileName = null;
                    try
                    {
                        // When the server is stopped or embedded, no bill is picked, but the
                        // finally block still runs CheckCommandFile. Command files are therefore
                        // answered in every state.
                        if (ServerState.ServerIsRunning)
                        {
                            if (GlobalGalviren.Embedded)
                            {
                                return;
                            }
                            billFileName = GetNewBillFileNumber(GlobalGalviren.ServerManager.WorkingFolder);
                            if (string.IsNullOrEmpty(billFileName))
                            {
                                return;
                            }
                            // Waits half a second after a bill is found and before it is read,
                            // while still holding the scan lock.
                            Thread.Sleep(500);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Marked critical (true), because the error happened while looking for a
                        // bill and not while sending one.
                        ServerState.HandleException(ex, true);
                    }
                    finally
                    {
                        // The bill is handled in finally, so a bill name that was found is still
                        // sent even if a later step of the try block throws.
                        if (!string.IsNullOrEmpty(billFileName))
                        {
                            GlobalGalviren.ServerManager.LogAction("");
                            GlobalGalviren.ServerManager.LogAction("Zistená nová účtenka: " + billFileName);
                            // SendBill already moves a successful bill; only a false result leads
                            // to FailedBill, which moves the bill and its command file to the
                            // failed folder.
                            if (!SendBill(billFileName))
                            {
                                FailedBill(billFileName);
                            }

                            // Runs after each sent bill, whether sending worked or failed.
                            DeleteReturnFile();
                        }
                        // Runs on every scan, including when no bill was found, the server is
                        // stopped or GlobalGalviren.Embedded returned early.
                        CheckCommandFile();
                    }
                }
                catch (Exception ex)
                {
                    ServerState.HandleException(ex, false);
                }
            }
        }

        /// <summary>
        /// Deletes .xin return files in the configured working folder that were last accessed more
        /// than 3,600,000 ms (one hour) ago; nothing happens when the setting is off or the folder
        /// is missing.
        /// </summary>
        private void DeleteReturnFile()
        {
            if (!GlobalGalviren.Config.DeleteReturnFile)
            {
                return;
            }
            DirectoryInfo di = new DirectoryInfo(GlobalGalviren.Config.WorkingFolderPath);
            if (!di.Exists)
            {
                return;
            }
            FileInfo[] fia = di.GetFiles("*.xin");
            for (int i = 0; i < fia.Length; i++)
            {
                int miliSec = 3600000;
                if ((DateTime.Now - fia[i].LastAccessTime).TotalMilliseconds > miliSec)
                {
                    fia[i].Delete();
                }
            }
        }

        /// <summary>
        /// Returns the full path of a bill file in the folder named "blocek[number]" with the bill
        /// extension, or null when none matches. If the folder is missing, the user is asked
        /// whether to create it; refusing stops the server and returns null, and a failure to
        /// create it also returns null.
        /// </summary>
        internal string GetNewBillFileNumber(string path)
        {
            int billNo = 999999999;
            string billFileName = "";
            DirectoryInfo di = new DirectoryInfo(path);
            if (!di.Exists)
            {
                try
                {
                    if (GlobalGalviren.GalvirenMsg.ShowQuestionBox("Upozornenie: Pracovný adresár '" + di.FullName + "' pre účtenky neexistuje!\r\nChcete tento adresár vytvoriť?", true))
                    {
                        di.Create();
                        GlobalGalviren.ServerManager.LogAction("Pracovný adresár bol vytvorený.");
                    }
                    else
                    {
                        GlobalGalviren.ServerManager.LogAction("Pracovný adresár neexistuje - kontrola účteniek bude zastavená.");
                        StopLisening();
                        return null;
                    }
                }
                catch (Exception)
                {
                    GlobalGalviren.ServerManager.LogAction("Nepodarilo sprístupniť pracovný adresár.");
                    return null;
                }
            }

            // Files with another extension are skipped, so command files and return files are
            // never picked as bills.
            FileInfo[] fiArray = di.GetFiles();
            for (int i = 0; i < fiArray.Length; i++)
            {
                FileInfo fi = fiArray[i];
                if (fi.Extension != BillExtension)
                {
                    continue;
                }
                //soubory beginning with blocek[
                if (fi.Name.IndexOf("blocek[") > -1)
                {
                    //read filename with number
                    string billNoString = fi.Name.Substring(7);
                    // The number sits between the 7-character prefix and the first "]": for
                    // "blocek[12].xout", Substring(7) gives "12].xout", and cutting at "]" leaves
                    // "12".
                    int index = billNoString.IndexOf("]");
                    billNoString = billNoString.Substring(0, index);
                    try
                    {
                        // A number that does not parse throws FormatException and the file is
                        // skipped; a negative number is skipped too.
                        int fileBillNo = int.Parse(billNoString);
                        if (fileBillNo > -1)
                        {
                            billNo = fileBillNo;
                            billFileName = fi.FullName;
                        }
                    }
                    catch (FormatException)
                    {
                    }
                }
            }

            // The starting value still being there means no file matched, so null is returned and
            // the scan sends nothing.
            if (billNo == 999999999)
            {
                billNo = 0;
                billFileName = null;
            }

            return billFileName;
        }

        /// <summary>
        /// Reads a bill file together with its matching command file, logs it, and lets the device
        /// sell the items or run the commands. On success the bill is moved to the successful
        /// folder and a return file is written. On failure an error return file is written if one
        /// was requested, and false tells the caller to move the bill to the failed folder.
        /// </summary>
        private bool SendBill(string fileFullName)
        {
            GlobalGalviren.ShowProgress(1);
            // Starts as true, so an exception thrown before the bill's own flag is read still
            // writes an error return file.
            bool rerutnAnswer = true;
            bool success = false;
            OutputDevice od = null;
            Bill bill = null;
            try
            {
                GlobalGalviren.ServerManager.LogAction("Načítanie účtenky.");
                bill = ReadFile(fileFullName);
                // Commands from a command file with the same base name are added to the bill
                // before it is logged or sold.
                ReadBillCommand(ref bill, fileFullName);
                if (bill.BillItems.Count > 0)
                    GlobalGalviren.ServerManager.LogBill(bill.OriginalXml);
                else
                    GlobalGalviren.ServerManager.LogCommands(bill.OriginalXml);

                // Copied out so the catch block can still use the bill's choice after a later step
                // throws.
                rerutnAnswer = bill.RerutnAnswer;
                GlobalGalviren.ServerManager.OnStartSale(bill);
                if (bill == null)
                {
                    return false;
                }

                od = GlobalGalviren.GetOutputDeviceByCode(bill.DeviceInfo);
                GlobalGalviren.ShowProgress(5);
                GlobalGalviren.ServerManager.LogAction("Začiatok predaja účtenky: " + fileFullName);
                Stopwatch taskStopWatch = Stopwatch.StartNew();
                // Bill items take priority: a bill with items is sold, and any extra commands go
                // with the bill to the device. A bill with only commands runs them and counts as a
                // success. A bill with neither throws a MessageException, which the catch block
                // turns into an error answer.
                if (bill.BillItems.Count > 0)
                {
                    od.SendBill(bill, out success, Galviren.Classes.ProcessingData.ListeningServerType.FileServer);
                }
                else if (bill.Commands != null && bill.Commands.Count > 0)
                {
                    od.ExecuteCommands(bill, false, false, Galviren.Classes.ProcessingData.ListeningServerType.FileServer);
                    success = true;
                }
                else
                {
                    throw new MessageException(Galviren.Properties.Resources.NullableBill);
                }
                // The elapsed seconds are logged only when the sale succeeds.
                taskStopWatch.Stop();

                GlobalGalviren.ShowProgress(96);
                if (success)
                {
                    // Only a successful sale resets the device state to OK; on failure, the
                    // device's event text becomes the error sent to OnErrorSale and written to the
                    // return file.
                    od.DeviceState.SetStateOk();

                    GlobalGalviren.ServerManager.LogAction(string.Format("Predaj úspešný - presun účtenky ({0}s)", taskStopWatch.Elapsed.TotalSeconds));
                    // Moves the bill and its same-named command file into a month subfolder of the
                    // successful folder, before the return file is written.
                    MoveFile(GlobalGalviren.ServerManager.WorkingFolder, GlobalGalviren.ServerManager.SuccessfulFolder, fileFullName, false);
                    CreateReturnFile(bill);
                    GlobalGalviren.ServerManager.LogAction("Koniec predaja účtenky: " + fileFullName);
                    GlobalGalviren.ServerManager.OnEndSale(bill);
                }
                else
                {
                    GlobalGalviren.ServerManager.OnErrorSale(bill, od.DeviceState.EventText);
                    if (bill.RerutnAnswer)
                    {
                        CreateReturnFileError(fileFullName, od.DeviceState.EventText, bill);
                    }
                }

                GlobalGalviren.ShowProgress(100);
            }
            catch (Exception ex)
            {
                ServerState.HandleException(ex, false);
                // A fresh Bill is passed because the read bill may be null at this point; the
                // error text is the exception's.
                GlobalGalviren.ServerManager.OnErrorSale(new Bill(), ex.Message);
                if (rerutnAnswer)
                {
                    CreateReturnFileError(fileFullName, ex.Message, bill);
                }
            }
            finally
            {
                GlobalGalviren.ShowProgress(0);
            }

            return success;
        }

        /// <summary>
        /// Moves the bill and its same-named command file into the failed folder; errors are
        /// reported and not rethrown, so the scan goes on to DeleteReturnFile and CheckCommandFile.
        /// </summary>
        private void FailedBill(string fileFullName)
        {
            try
            {
                GlobalGalviren.ServerManager.LogAction("Zistená chyba pri predaji.");
                GlobalGalviren.ServerManager.LogAction("Účtenka: " + fileFullName + " bola presunutá do adresára pre zlyhané účtenky.");
                MoveFile(GlobalGalviren.ServerManager.WorkingFolder, GlobalGalviren.ServerManager.FailedFolder, fileFullName, true);
            }
            catch (Exception ex)
            {
                ServerState.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Writes the success answer next to the bill in the working folder. GermanBilZenrolia
        /// bills get a code page 1250 ".in" file with the new bill number on the first line and the
        /// sale date as yyyyMMdd-HHmmss on the second, and only when CreateOutputFile is set. Other
        /// bill types save the returned answers as ".xin" when the bill asked for an answer.
        /// </summary>
        private void CreateReturnFile(Bill bill)
        {
            if (bill == null || bill.FileInfo == null)
            {
                return;
            }

            if (GlobalGalviren.Config.BillType == GalvirenBillType.GermanBilZenrolia)
            {
                if (!GlobalGalviren.Config.CreateOutputFile)
                {
                    return;
                }
                StreamWriter sw = new StreamWriter(GlobalGalviren.ServerManager.WorkingFolder + "//" + bill.FileInfo.Name.Replace(bill.FileInfo.Extension, ".in"), false, Encoding.GetEncoding(1250));
                sw.WriteLine(bill.NewBillNo.ToString());
                sw.WriteLine(bill.NewBillSaleDate.ToString("yyyyMMdd-HHmmss"));
                sw.Close();

            }
            else
            {
                if (bill.RerutnAnswer)
                {
                    bill.ReturnedAnswerCollection.Save(GlobalGalviren.ServerManager.WorkingFolder + "//" + bill.FileInfo.Name.Replace(bill.FileInfo.Extension, ".xin"), bill);
                }
            }
        }

        /// <summary>
        /// Writes the failure answer for a bill file. GermanBilZenrolia gets a ".in" file with "-1"
        /// and then the error text, only when CreateOutputFile is set. Default bills get a ".xin"
        /// built from the bill's answers, or from a new collection when the bill is null, with one
        /// sale answer holding the error added if the collection is empty. Other bill types get no
        /// file.
        /// </summary>
        private void CreateReturnFileError(string fileFullName, string error, Bill bill)
        {
            FileInfo fi = new FileInfo(fileFullName);
            if (GlobalGalviren.Config.BillType == GalvirenBillType.GermanBilZenrolia)
            {
                if (!GlobalGalviren.Config.CreateOutputFile)
                {
                    return;
                }
                StreamWriter sw = new StreamWriter(GlobalGalviren.ServerManager.WorkingFolder + "//" + fi.Name.Replace(fi.Extension, ".in"), false, Encoding.GetEncoding(1250));
                sw.WriteLine("-1");
                sw.WriteLine(error);
                sw.Close();
            }
            else
            {
                if ((GlobalGalviren.Config.BillType == GalvirenBillType.Default))
                {
                    DateTime dt = DateTime.Now;
                    AnswerCollection answerCollection = bill != null ? bill.ReturnedAnswerCollection : new AnswerCollection();
                    if ((answerCollection.Count == 0))
                    {
                        answerCollection.Add(new odpoved(Command.Sale, dt, error));
                    }
                    answerCollection.Save(GlobalGalviren.ServerManager.WorkingFolder + "//" + fi.Name.Replace(fi.Extension, ".xin"), bill);
                }
            }
        }


        /// <summary>
        /// Moves every bill or command file in the source folder whose base name matches
        /// fileFullName into a yyyy-MM subfolder of the destination folder, and creates both
        /// folders as needed. A missing source folder is created, and the method returns false
        /// without moving anything. The return value is not used by the callers in this class.
        /// </summary>
        public bool MoveFile(string sourceFolder, string destinationFolder, string fileFullName, bool isError)
        {
            DirectoryInfo sourceDircetory = new DirectoryInfo(sourceFolder);
            if (!sourceDircetory.Exists)
            {
                sourceDircetory.Create();
                return false;
            }
            DirectoryInfo dircetoryInfo = new DirectoryInfo(destinationFolder);
            if (!dircetoryInfo.Exists)
            {
                dircetoryInfo.Create();
            }

            dircetoryInfo = new DirectoryInfo(Path.Combine(dircetoryInfo.FullName, DateTime.Now.ToString("yyyy-MM")));
            if (!dircetoryInfo.Exists)
            {
                dircetoryInfo.Create();
            }

            destinationFolder = dircetoryInfo.FullName;
            FileInfo fi = new FileInfo(fileFullName);
            FileInfo[] billNoArray = sourceDircetory.GetFiles();
            for (int i = 0; i < billNoArray.Length; i++)
            {
                FileInfo fileInfo = billNoArray[i];
                // Matches by base name without regard to case, so "Blocek[5].OUT" is found for
                // "blocek[5].out"; the bill's command file of the same base name moves with it.
                if (new[] { this.BillExtension, CommandExtension }.Contains(GlobalGalviren.ToLowerOrDefault(fileInfo.Extension)) && (fileInfo.Name.ToLower().Replace(fileInfo
                    .Extension.ToLower(), "") == fi.Name.ToLower().Replace(fi.Extension.ToLower(), "")))
                {
                    // The full name, extension included, gets a timestamp and the extension again:
                    // "blocek[5].xout" becomes "blocek[5].xout-" plus a yyyyMMdd-HHmmss stamp and
                    // ".xout", so moves of the same name on different runs do not collide.
                    string name = fileInfo.Name + "-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + fileInfo.Extension;
                    string destFileName = Path.Combine(destinationFolder, name);
                    fileInfo.MoveTo(destFileName);
                }
            }

            return true;
        }

        /// <summary>
        /// Turns the bill path into the command file path by swapping the extension, and adds that
        /// file's commands to the bill when the file exists and parses. The bill argument is
        /// changed in place.
        /// </summary>
        private void ReadBillCommand(ref Bill bill, string billFileName)
        {
            if ( GlobalGalviren.Config.DisableCommandFile)
            {
                return;
            }
            FileInfo fileInfo = new FileInfo(billFileName);
            if (fileInfo.Extension == BillExtension)
            {
                // For example, "blocek[3].xout" becomes "blocek[3].xcmd".
                billFileName = billFileName.Replace(BillExtension, CommandExtension);
            }

            fileInfo = new FileInfo(billFileName);
            if (!fileInfo.Exists)
            {
                return;
            }

            GlobalGalviren.ServerManager.LogAction("Nájdenie a načítanie príkazového dokumentu.");

            Bill commandBill = Bill.BillFromFile(fileInfo.FullName);
            if (commandBill != null)
            {
                bill.Commands.AddRange(commandBill.Commands);
            }
        }

        /// <summary>
        /// Default bills use ".xout"; every other bill type uses ".out".
        /// </summary>
        public string BillExtension
        {
            get
            {
                if (GlobalGalviren.Config.BillType != GalvirenBillType.Default)
                {
                    return ".out";
                }
                return ".xout";
            }
        }

        public string CommandExtension
        {
            get
            {
                return ".xcmd";
            }
        }

        /// <summary>
        /// Files with this extension only wake the watcher; no scan step reads or deletes them.
        /// </summary>
        public string EmptyReiseWatcherExtension
        {
            get
            {
                return ".xhlp";
            }
        }

        /// <summary>
        /// Opens the bill with code page 1250, retrying after an IOException. With RepeatNo set to
        /// 3, attempts 1 to 3 are logged and followed by a pause of RepeatTimeout ms, and the
        /// fourth failure is rethrown. Default bills are read whole and parsed as XML; other bill
        /// types keep the reader open and pass it to MakeGermanBill, which closes it.
        /// </summary>
        private Bill ReadFile(string fileFullName)
        {
            Bill bill;
            StreamReader sr = null;
            //if pocet pokusov
            int repeat = GlobalGalviren.Config.RepeatNo;
            int timeout = GlobalGalviren.Config.RepeatTimeout;
            string xml = "";
            //kontrols read 
            int i = 0;
            while (true)
            {
                i++;
                try
                {
                    if (GlobalGalviren.Config.BillType == GalvirenBillType.Default)
                    {

                        // The reader is closed in the inner finally, so a failed read does not
                        // keep the bill file open for the next retry.
                        sr = new FileStreamServices().GetStreamReader(fileFullName, Encoding.GetEncoding(1250), 1000);
                        try
                        {
                            xml = sr.ReadToEnd();
                        }
                        finally
                        {
                            sr.Close();
                        }
                        break;
                    }
                    else sr = new FileStreamServices().GetStreamReader(fileFullName, Encoding.GetEncoding(1250), 1000);

                    break;
                }
                // catch open file excetpion
                catch (IOException e)
                {
                    if (i > repeat)
                    {
                        throw e;
                    }
                    GlobalGalviren.ServerManager.LogAction("Nepodarilo sa načítať účtenku: " + e.Message);
                    GlobalGalviren.ServerManager.LogAction("Opätovný pokus o načítanie za: " + GlobalGalviren.Config.RepeatTimeout + "ms.");
                    Thread.Sleep(timeout);
                }
            }
            if (GlobalGalviren.Config.BillType == GalvirenBillType.Default)
            {
                bill = Bill.BillFromXml(xml, fileFullName);
            }
            else
            {
                bill = MakeGermanBill(sr, fileFullName);
            }
            return bill;
        }

        /// <summary>
        /// Handles each non-empty command file in the working folder that has no bill file of the
        /// same base name (compared without regard to case). A command file with such a bill is
        /// left in place for ReadBillCommand to merge when the bill is sent. Each handled file is
        /// deleted, and its non-null answers are saved as a ".xin" file of the same base name.
        /// </summary>
        private void CheckCommandFile()
        {
            if (GlobalGalviren.Config.DisableCommandFile)
            {
                return;
            }
            if (GlobalGalviren.ServerManager.WorkingFolder == "")
            {
                return;
            }

            DirectoryInfo di = new DirectoryInfo(GlobalGalviren.ServerManager.WorkingFolder);
            if (!di.Exists)
            {
                return;
            }

            FileInfo[] fileInfoArray = di.GetFiles();
            for (int i = 0; i < fileInfoArray.Length; i++)
            {
                FileInfo commandFileInfo = fileInfoArray[i];
                // An empty command file is still being written; its next change wakes a scan.
                if (commandFileInfo.Extension == CommandExtension && commandFileInfo.Length > 0)
                {
                    bool amountIs = false;
                    string billFileName = commandFileInfo.Name.Remove(commandFileInfo.Name.Length - CommandExtension.Length, CommandExtension.Length);
                    for (int j = 0; j < fileInfoArray.Length; j++)
                    {
                        FileInfo billFileInfo = fileInfoArray[j];
                        if (billFileInfo.Extension == BillExtension)
                        {
                            if (billFileInfo.Name.Remove(billFileInfo.Name.Length - BillExtension.Length, BillExtension.Length).ToUpper() == billFileName.ToUpper())
                            {
                                amountIs = true;
                                break;
                            }
                        }
                    }
                    if (!amountIs)
                    {
                        // A file that does not parse becomes an empty bill, which takes the else
                        // branch below and gets a format-error answer.
                        Bill commandBill = Bill.BillFromFile(commandFileInfo.FullName);
                        if (commandBill == null)
                        {
                            commandBill = new Bill();
                        }
                        try
                        {
                            if (commandBill != null && commandBill.Commands.Count > 0)
                            {
                                OutputDevice od = GlobalGalviren.GetOutputDeviceByCode(commandBill.DeviceInfo);
                                // A running server passes all commands to the device. A stopped
                                // server runs only the state checks, the app window and exit
                                // commands and the server start/stop commands; GetVersion gets an
                                // empty answer, and any other command except None gets a "cannot
                                // be executed, server not working" answer.
                                if (ServerState.ServerIsRunning)
                                {
                                    od.ExecuteCommands(commandBill, false, false, ListeningServerType.FileServer);
                                }
                                else
                                {
                                    GlobalGalviren.ServerManager.LogAction("");
                                    IEnumerator<CommandDef> commands = commandBill.Commands.GetEnumerator();
                                    while (commands.MoveNext())
                                    {
                                        CommandDef command = commands.Current;
                                        if (command.Equals(null))
                                        {
                                            continue;
                                        }
                                        switch (command.Command)
                                        {
                                            case Command.CheckState:
                                                commandBill.ReturnedAnswerCollection.Add(od.ExecuteCommand(command, Galviren.Classes.ProcessingData.ListeningServerType.FileServer), command.Answer);
                                                continue;
                                            case Command.CheckPrintState:
                                                commandBill.ReturnedAnswerCollection.Add(od.ExecuteCommand(command, Galviren.Classes.ProcessingData.ListeningServerType.FileServer), command.Answer);
                                                continue;
                                            case Command.CheckState2:
                                                commandBill.ReturnedAnswerCollection.Add(od.ExecuteCommand(command, Galviren.Classes.ProcessingData.ListeningServerType.FileServer), command.Answer);
                                                continue;
                                            case Command.AppExit:
                                                commandBill.ReturnedAnswerCollection.Add(od.ExecuteCommand(command, Galviren.Classes.ProcessingData.ListeningServerType.FileServer), command.Answer);
                                                continue;
                                            case Command.AppMax:
                                                commandBill.ReturnedAnswerCollection.Add(od.ExecuteCommand(command, Galviren.Classes.ProcessingData.ListeningServerType.FileServer), command.Answer);
                                                continue;
                                            case Command.GetVersion:
                                                commandBill.ReturnedAnswerCollection.Add(new Galviren.Classes.ProcessingData.odpoved("", Command.GetVersion));
                                                continue;
                                            case Command.AppMin:
                                                commandBill.ReturnedAnswerCollection.Add(od.ExecuteCommand(command, Galviren.Classes.ProcessingData.ListeningServerType.FileServer), command.Answer);
                                                continue;
                                            case Command.ServerStart:
                                                commandBill.ReturnedAnswerCollection.Add(od.ExecuteCommand(command, Galviren.Classes.ProcessingData.ListeningServerType.FileServer), command.Answer);
                                                continue;
                                            case Command.ServerStop:
                                                commandBill.ReturnedAnswerCollection.Add(od.ExecuteCommand(command, Galviren.Classes.ProcessingData.ListeningServerType.FileServer), command.Answer);
                                                continue;
                                        }
                                        if (command.Command != Command.None)
                                        {
                                            string commandText = GetCommandText(command.Command);
                                            GlobalGalviren.ServerManager.LogAction("Príkaz: '" + commandText + "' nie je možné vykonať. Server nepracuje!");
                                            commandBill.ReturnedAnswerCollection.Add(new Galviren.Classes.ProcessingData.odpoved(command.command, "Príkaz: '" + commandText + "' nie je možné vykonať. Server nepracuje!"), command.Answer);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                commandBill.ReturnedAnswerCollection.Add(new Galviren.Classes.ProcessingData.odpoved(Command.None, "Súbor príkazu nemá správny formát."), true);
                            }
                        }
                        catch (Exception ex)
                        {
                            GlobalGalviren.HandleException(ex, false, new object[] { });
                            commandBill.ReturnedAnswerCollection.Add(new Galviren.Classes.ProcessingData.odpoved(Command.None, ex.Message), true);
                        }
                        finally
                        {
                            // The command file is deleted in finally, so a command file is handled
                            // once even when its commands throw.
                            commandFileInfo.Delete();
                        }
                        AnswerCollection commandAnswers = new AnswerCollection();
                        // Null answers are dropped before saving, so an answer file is written
                        // only when at least one real answer exists.
                        commandAnswers.AddRange(from x in commandBill.ReturnedAnswerCollection
                                                where x != null
                                                select x);
                        if (commandAnswers != null && commandAnswers.Count > 0)
                        {
                            // The answer file takes the command file's path with ".xcmd" replaced
                            // by ".xin".
                            commandAnswers.Save(commandFileInfo.FullName.Replace(commandFileInfo.Extension, ".xin"), commandBill);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the Title of the command's CommandAttribute, or "Nedefinovaný" when the command
        /// has none; it is used only in log and answer text.
        /// </summary>
        public string GetCommandText(Command cmd)
        {
            CommandAttribute commandAttribute = GlobalGalviren.GetAtt<CommandAttribute>(cmd);
            if (commandAttribute == null)
            {
                return "Nedefinovaný";
            }
            return commandAttribute.Title;
        }

        /// <summary>
        /// Builds a bill from a text file in two passes. The first pass finds the line containing
        /// "netto" and reads the tax rate from the next line. The second pass reopens the file,
        /// skips a fixed header of seven lines, and reads items of six lines each until a "netto"
        /// line or 500 items. The reader passed in is closed, and the second reader is closed in
        /// finally.
        /// </summary>
        private Bill MakeGermanBill(StreamReader sr, string fileFullName)
        {
            try
            {
                decimal dph = decimal.MinusOne;
                while (!sr.EndOfStream)
                {
                    string line = sr.ReadLine();
                    if (line.IndexOf("netto") > -1)
                    {
                        string dphString = this.ReadGermanLine(sr.ReadLine());
                        dphString = dphString.Replace("%", "");
                        dphString = dphString.Trim();
                        // The rate line is cut after "]]", its "%" removed and the rest trimmed,
                        // so "[[x]] 20 %" gives 20; text that does not convert gives 0.
                        dph = GlobalGalviren.ToDecimal(dphString, new decimal?(0m)).Value;

                        break;
                    }
                }
                sr.Close();
                // The rate keeps its starting value of -1 when no "netto" line was found, and the
                // file is then rejected with a MessageException.
                if (dph < 0)
                {
                    throw new MessageException("Neznáma dph: '" + dph + "'!", new object[0]);
                }
                sr = new FileStreamServices().GetStreamReader(fileFullName, Encoding.GetEncoding(1250), 1000);
                sr.ReadLine();
                sr.ReadLine();
                sr.ReadLine();
                sr.ReadLine();
                sr.ReadLine();
                sr.ReadLine();
                this.ReadGermanLine(sr.ReadLine());
                List<BillItem> billItems = new List<BillItem>();

                for (int i = 0; i < 500; i++)
                {
                    string line2 = sr.ReadLine();
                    if (line2.IndexOf("netto") > -1)
                    {
                        break;
                    }
                    // Each item is six lines in this order: one line not used, name, quantity,
                    // unit (lowercased), unit price and line total.
                    line2 = ReadGermanLine(line2);
                    string lineName = ReadGermanLine(sr.ReadLine());
                    string quontityString = ReadGermanLine(sr.ReadLine());
                    decimal quontity = GlobalGalviren.ToDecimal(quontityString, new decimal?(0)).Value;
                    string unit = ReadGermanLine(sr.ReadLine()).ToLower();
                    string priceString = ReadGermanLine(sr.ReadLine());
                    decimal priceDph = GlobalGalviren.ToDecimal(priceString, new decimal?(0)).Value;
                    string lineTotalPriceString = ReadGermanLine(sr.ReadLine());
                    decimal lineTotalPrice = GlobalGalviren.ToDecimal(lineTotalPriceString, new decimal?(0)).Value;
                    // A rate of 0 keeps the price as it is; otherwise the price is multiplied by 1
                    // plus the rate over 100, so 10 at 20 becomes 12.
                    decimal priceWithoutDph = (dph == 0) ? priceDph : (priceDph * (1 + dph / 100));

                    //Urobený absolútny hodnot preto, že PaRk uvádza záporné ceny pri návrate tovaru
                    if (priceWithoutDph < 0 || quontity < 0)
                    {
                        // A negative price or a negative quantity makes the quantity negative and
                        // the price positive. For example, quantity 2 with price -5 becomes
                        // quantity -2 with price 5, and the item is marked Storno below.
                        quontity = Math.Abs(quontity) * -1;
                        priceWithoutDph = Math.Abs(priceWithoutDph);
                    }
                    else
                    {
                        quontity = Math.Abs(quontity);
                        priceWithoutDph = Math.Abs(priceWithoutDph);
                    }
                    SaleItemTask saleItemTask = SaleItemTask.Normal;
                    if (quontity < 0)
                    {
                        saleItemTask = SaleItemTask.Storno;
                    }
                    billItems.Add(new BillItem { Name = lineName, UnitText = unit, Dph = new Dph(dph), UnitPrice = priceWithoutDph, Quantity = quontity, SpecificationSale = saleItemTask });
                }
                // Only the file info and the items are set on the new bill; its other fields keep
                // the values the Bill class gives them.
                Bill billFile = new Bill
                {
                    FileInfo = new FileInfo(fileFullName),
                    BillItems = billItems
                };
                return billFile;
            }
            finally
            {
                sr.Close();
            }
        }

        /// <summary>
        /// Returns the trimmed text after the first "]]". When the line has no "]]", IndexOf gives
        /// -1, and the text from the second character on is returned.
        /// </summary>
        private string ReadGermanLine(string line)
        {
            return line.Substring(line.IndexOf("]]") + 2).Trim();
        }

        #region IListeningServer

        /// <summary>
        /// Does nothing when the file server is switched off or already started. In watcher mode,
        /// the watcher path is set now if it was missing, the folder's current files are counted
        /// and scanned, and a missing folder sets an error state and shows an error box. In timer
        /// mode the timer is started. In both modes the state is set to started.
        /// </summary>
        public void StartLisening()
        {
            if (!GlobalGalviren.Config.FileServer)
            {
                return;
            }
            if (WatchWorkingDirStarted)
            {
                return;
            }
            try
            {
                if (GlobalGalviren.Config.FileWatcher)
                {
                    if (string.IsNullOrEmpty(fileWatcher.Path))
                    {
                        if (Directory.Exists(GlobalGalviren.Config.WorkingFolderPath))
                            fileWatcher.Path = GlobalGalviren.Config.WorkingFolderPath;
                    }
                    if (string.IsNullOrEmpty(fileWatcher.Path))
                    {
                        ServerState.SetState(string.Format("Cesta k pracovnému adresáru '{0}' neexistuje.", GlobalGalviren.Config.WorkingFolderPath), TraceEventType.Error);
                        GlobalGalviren.ServerManager.LogAction(ServerState.EventText);
                        GlobalGalviren.GalvirenMsg.ShowErrorBox(ServerState.EventText);
                        return;
                    }
                    fileWatcher.EnableRaisingEvents = true;
                    ServerState.SetStateStart();
                    WatchWorkingDirStarted = true;
                    try
                    {
                        // Files already in the folder raise no watcher events, so each one is
                        // counted as a change; for example, 4 files lead to 4 scans.
                        int countOfFiles = Directory.GetFiles(GlobalGalviren.Config.WorkingFolderPath).Length;
                        if (countOfFiles > 0)
                        {
                            WatcherChangesCount += countOfFiles;
                            WatcherReise();
                        }
                    }
                    catch (Exception ex)
                    {
                        ServerState.HandleException(ex, false, "Nastal problém pri zistení počtu súborov v pracovnom adresári: " + ex.Message);
                    }
                }
                else
                {
                    tmrReadFile.Start();
                    ServerState.SetStateStart();
                    WatchWorkingDirStarted = true;
                }
            }
            catch (Exception ex)
            {
                // Marked critical (true), because the server failed to start.
                ServerState.HandleException(ex, true);
            }
        }

        public void StopLisening()
        {
            try
            {
                if (!WatchWorkingDirStarted)
                {
                    return;
                }

                // A stopped server that stays switched on keeps scanning, so command files (state,
                // SERVER_START, ...) are still answered (CheckCommandFile); Dispose ends the scans.
                if (!IsActive && GlobalGalviren.Config.FileWatcher)
                {
                    fileWatcher.EnableRaisingEvents = false;
                }
                else if (!IsActive)
                {
                    tmrReadFile.Stop();
                }
                WatchWorkingDirStarted = false;
            }
            catch (Exception ex)
            {
                ServerState.HandleException(ex, true);
            }
            finally
            {
                // Set again in finally, and the state set to stopped, even when stopping threw.
                WatchWorkingDirStarted = false;
                ServerState.SetStateStop();
            }
        }

        /// <summary>
        /// Follows the shared ServerState and not WatchWorkingDirStarted; both are changed together
        /// by StartLisening and StopLisening.
        /// </summary>
        public bool IsLisening
        {
            get { return ServerState.ServerIsRunning; }
        }

        /// <summary>
        /// True while the FileServer setting is on. StopLisening leaves the watcher or timer
        /// running in that case.
        /// </summary>
        public bool IsActive
        {
            get { return GlobalGalviren.Config.FileServer; }
        }

        /// <summary>
        /// Turns off both the watcher and the timer, whatever the mode and the FileServer setting,
        /// after StopLisening has set the state to stopped.
        /// </summary>
        public void Dispose()
        {
            StopLisening();
            fileWatcher.EnableRaisingEvents = false;
            tmrReadFile.Stop();
        }
        #endregion
    }
}
