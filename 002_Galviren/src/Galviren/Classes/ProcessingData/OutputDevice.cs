/*
 * Wraps one configured output device behind a single ICash driver and turns bills and commands
 * into calls on it, most of which return an odpoved answer. ConfigDevice selects the driver:
 * InitializeDevice builds it, CreateDevice adds error handling around that, and many entry points
 * build the driver on demand while OutputDriver is still null. Before most device calls a method
 * checks IsFunctionAllow, which joins the country rule with the capability tables, and then
 * usually TestDeviceReady, which records its outcome in the shared DeviceState. The port is opened
 * on demand and closed in finally blocks, and the PortOpen property ignores requests for types
 * whose table refuses PortOpen. Most methods report errors through GlobalGalviren.HandleException
 * and turn them into answers rather than throwing them.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading;

using Galviren.Classes.Config;
using Galviren.Classes.Device;
using Galviren.Classes.Device.Display;
using Galviren.Classes.Device.Elfp;
using Galviren.Classes.Device.Pegas;
using Galviren.Classes.Device.ServerService;
using Galviren.Properties;
using Galviren.Forms;
using System.Xml.Linq;
using System.IO;
using Tools;
using Galviren.Classes.Device.EET;
using System.Diagnostics;
using System.Windows.Forms;
using TorneLio;

#endregion

namespace Galviren.Classes.ProcessingData
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public partial class OutputDevice : IDisposable
    {
        #region Data members

        /// <summary>
        /// Every device-type decision reads this field: the capability tables, GetUseDevice and
        /// driver construction. Replacing it changes the capability answers at once, while the
        /// existing driver stays until InitializeDevice runs again.
        /// </summary>
        private ConfigDevice configDevice;

        /// <summary>
        /// Ovládaný výstupný zariadenie.
        /// </summary>
        ICash outputDriver = null;

        /// <summary>
        /// Stav výstupného zariadenia.
        /// </summary>
        DeviceState4 deviceState;

        /// <summary>
        /// Pokud je false, je třeba provést createDevice.
        /// </summary>
        bool deviceCreated = false;

        /// <summary>
        /// Pokud true, tak se na začátku testu provede zobrazení dema.
        /// </summary>
        bool showDemoOnDisplay = true;

        /// <summary>
        /// Serializes TestDeviceReady(), so two tests cannot open and close the driver's port at
        /// the same time. Other methods that open the port do not take this lock.
        /// </summary>
        private object lockTestDevice = new object();
        #endregion

        #region Constructors

        /// <summary>
        /// Creates and initializes OutputDevice.
        /// </summary>
        /// <param name="configDevice">Sent to initialize. Cannot be null.</param>
        public OutputDevice(ConfigDevice configDevice)
        {
            // Only the configuration is stored here. The driver is built later by CreateDevice or
            // InitializeDevice, often on the first call that finds OutputDriver null.
            this.ConfigDevice = configDevice;
        }

        #endregion

        #region Processing data

        #region Get,Set

        /// <summary>
        /// Konfigurace výstupného zařízení.
        /// </summary>
        public ConfigDevice ConfigDevice
        {
            get { return this.configDevice; }
            set { this.configDevice = value; }
        }

        /// <summary>
        /// Ovládacího ovladače pro výstup.
        /// </summary>
        public ICash OutputDriver
        {
            get { return this.outputDriver; }
            private set { this.outputDriver = value; }
        }

        /// <summary>
        /// Returns null for any driver other than POSServerDevice and before any driver exists.
        /// </summary>
        public POSClient POSClient
        {
            get
            {
                if (OutputDriver is POSServerDevice)
                {
                    return (OutputDriver as POSServerDevice).POSClient;
                }
                return null;
            }
        }

        /// <summary>
        /// Pokud true, při příštím testu zařízení se na displeji spustí demo.
        /// </summary>
        public bool ShowDemoOnDisplay
        {
            get { return showDemoOnDisplay; }
            set { showDemoOnDisplay = value; }            
        }

        /// <summary>
        /// Stav výstupného zariadenia.
        /// </summary>
        public DeviceState4 DeviceState
        {
            get
            {
                // Built on first read with the DeviceNotInitiated text at Warning level, using
                // type 0 and null codes when there is no configuration. After that the same object
                // is returned, and SetState, SetStateOk and the test methods update it in place.
                if (this.deviceState == null)
                {
                    this.deviceState = new DeviceState4((DeviceType)(this.ConfigDevice == null ? 0 : this.ConfigDevice.DeviceType), (this.ConfigDevice == null ? null : this.ConfigDevice.Codes), false, false, Resources.DeviceNotInitiated, TraceEventType.Warning, this);
                }
                return this.deviceState;
            }
        }

        /// <summary>
        /// Pokud je false, je třeba provést createDevice.
        /// </summary>
        public bool DeviceCreated
        {
            get { return deviceCreated; }
            set { deviceCreated = value; }
        }
        #endregion Get,Set

        #region CreateDevice
        /// <summary>
        /// Vytvoří zařízení.
        /// </summary>
        /// <returns></returns>
        public bool CreateDevice()
        {
            // Returns true only when InitializeDevice finished without throwing. On failure the
            // exception is reported and false is returned, and DeviceCreated keeps its earlier
            // value.
            bool retValue = false;
            DeviceType dt = this.ConfigDevice.DeviceType;
            try
            {
                // GetUseDevice only reads the configured type and builds nothing; the driver comes
                // from InitializeDevice, which throws for a type it has no case for.
                this.GetUseDevice();

                this.InitializeDevice();

                retValue = true;
                // DeviceCreated becomes true only on success, and Dispose resets it.
                this.DeviceCreated = true;
                return retValue;
            }
            catch (Exception ex)
            {
                // The user message box appears only outside embedded mode, and the
                // DeviceInitializationFailed text goes with the report.
                this.HandleException(ex, GlobalGalviren.Embedded == false, Resources.DeviceInitializationFailed);
                retValue = false;
            }
            finally
            {
                // After a successful build the port is closed, so a new driver starts with its
                // port shut. After a failure the port is left as it was.
                if (retValue)
                {
                    this.PortOpen = false;
                }
            }
            return retValue;
        }

        /// <summary>
        /// Vytvoří ovladač výstupného zařízení.
        /// </summary>
        /// <returns></returns>
        public bool InitializeDevice()
        {
            // Replaces the current driver with a new one for the configured type and returns true.
            // Failure is signalled only by an exception, such as MessageException for a type with
            // no case.
            DeviceType dt = this.GetUseDevice();
            try
            {
                // The old driver is disposed and its port closed before it is replaced. Errors at
                // that step are only reported, so the new driver is still built.
                if (this.OutputDriver != null)
                {
                    this.OutputDriver.Dispose();
                    this.OutputDriver.PortOpen = false;
                }
            }
            catch (Exception ex)
            {
                this.HandleException(ex, false);
            }

            switch (dt)
            {
                case DeviceType.TelbetecReg:
                    // A null ConfigReqTelbetec, or a CashType that matches none of the three
                    // listed, falls through to the generic clsCash driver.
                    if (this.ConfigDevice.ConfigReqTelbetec != null && this.ConfigDevice.ConfigReqTelbetec.CashType ==  CashType.EuroF150Flexy)
                    {
                        this.OutputDriver = new TorneLio.Euro150.Euro150Flexy(this.ConfigDevice.ConfigReqTelbetec);
                    }
                    else if (this.ConfigDevice.ConfigReqTelbetec != null && this.ConfigDevice.ConfigReqTelbetec.CashType == CashType.EuroF50Mini)
                    {
                        this.OutputDriver = new TorneLio.Euro50.Euro50Mini(this.ConfigDevice.ConfigReqTelbetec);
                    }
                    else if (this.ConfigDevice.ConfigReqTelbetec != null && this.ConfigDevice.ConfigReqTelbetec.CashType == CashType.EuroF50Cash)
                    {
                        this.OutputDriver = new TorneLio.Euro50.Euro50Cash(this.ConfigDevice.ConfigReqTelbetec);
                    }
                    else
                    {
                        this.OutputDriver = new TorneLio.clsCash(this.ConfigDevice.ConfigReqTelbetec);
                    }
                    break;

                case DeviceType.FM4000:
                    this.OutputDriver = new FMTelralix.FM4000Comm(this.ConfigDevice.ConfigFMTelralix);
                    break;

                case DeviceType.CashPrinter:
                    this.OutputDriver = new Galviren.Classes.Device.CashPrinter.CashPrinter(this.ConfigDevice.ConfigCashPrinter);
                    break;

                case DeviceType.EET:
                    this.OutputDriver = new Galviren.Classes.Device.EET.EETOnline(this.ConfigDevice.ConfigEETOnline);
                    break;

                case DeviceType.Display:
                    this.OutputDriver = new Galviren.Classes.Device.Display.Display(this.ConfigDevice.ConfigDisplay);
                    break;

                case DeviceType.TelbetecFP:
                    this.OutputDriver = new Galviren.Classes.Device.Elfp.Elfp(this.ConfigDevice.ConfigFPTelbetec);
                    break;

                case DeviceType.PegasFM06:
                    this.OutputDriver = new Galviren.Classes.Device.Pegas.PegasFM06(this.ConfigDevice.ConfigPegasFM06);
                    break;

                case DeviceType.POSServerClient:
                    // The POS server client driver receives this OutputDevice itself instead of a
                    // configuration section, which lets it read and report back through this
                    // object.
                    this.OutputDriver = new POSServerDevice(this);
                    break;

                case DeviceType.FiskalPRO:
                    this.OutputDriver = new Galviren.Classes.Device.FiskalPRO.FiskalPRODriver(this.ConfigDevice.ConfigFiskalPRO);
                    break;

                case DeviceType.PayTermEcr:
                    // indikace banky
                    this.ConfigDevice.ConfigPayTermEcr.BankCommType = Galviren.Classes.Device.PayTermEcr.PtcBankCommType.CSOB;
                    // The bank kind is written into the stored configuration section before the
                    // driver is built, so the same PayTermEcrDriver class serves both PayTermEcr
                    // and PayTermEcrTB.
                    this.OutputDriver = new Galviren.Classes.Device.PayTermEcr.PayTermEcrDriver(this.ConfigDevice.ConfigPayTermEcr);
                    break;
                    
                case DeviceType.PayTermEcrTB:
                    // indikace banky
                    this.ConfigDevice.ConfigPayTermEcrTB.BankCommType = Galviren.Classes.Device.PayTermEcr.PtcBankCommType.TB;
                    this.OutputDriver = new Galviren.Classes.Device.PayTermEcr.PayTermEcrDriver(this.ConfigDevice.ConfigPayTermEcrTB);
                    break;

                case DeviceType.PayFiskalPRO:
                    // AppMode is overwritten with PT in the stored ConfigPayFiskalPRO each time,
                    // so this type always runs the FiskalPRO driver as a terminal, whatever mode
                    // was saved.
                    this.ConfigDevice.ConfigPayFiskalPRO.AppMode = Galviren.Classes.Device.FiskalPRO.FiskalPROMode.PT;
                    this.OutputDriver = new Galviren.Classes.Device.FiskalPRO.FiskalPRODriver(this.ConfigDevice.ConfigPayFiskalPRO);
                    break;

                default:
                    {
                        // None and any other type without a case end here, and CreateDevice turns
                        // this into a false result.
                        throw new MessageException(Resources.ConfigIssueNoDevice);
                    }
            }

            if (this.OutputDriver != null)
            {
                // Progress events from each new driver go to the global progress display. The
                // handler is attached once per driver instance, because every call builds a new
                // instance.
                this.OutputDriver.ShowProgress += new ShowProgressEventHandler(GlobalGalviren.ShowProgress);
            }
            return true;
        }
        #endregion

        #region Send methods

        /// <summary>
        /// Prints one bill. It rejects empty sales, builds the driver if needed, tests readiness,
        /// runs the before-sale commands, sends the bill, then sets the bill number, date and
        /// answers and runs the after-sale commands. retValue is true only when the driver's
        /// SendBill returned true, and every failure is recorded as an answer on the bill instead
        /// of being thrown.
        /// </summary>
        public void SendBill(Bill deviceBill, out bool retValue, ListeningServerType sourceServerType)
        {
            retValue = false;
            try
            {
                System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
                sw.Stop();
                sw.Start();

                GlobalGalviren.ShowProgress(7);

                // A total or payments without a sold item is an empty sale (text-only bills print).
                if (deviceBill == null || !deviceBill.TotalInfo.PrintTotal && (deviceBill.Payments.Count > 0 || deviceBill.BillItems.Any(x => x != null && x.ItemType == ItemType.TotalSumar)))
                {
                    throw new MessageException(Resources.NullableBill);
                }
                // A missing driver is built here. If that fails, CreateDevice reports it and the
                // readiness test below records the failure in DeviceState.
                if (this.OutputDriver == null)
                {
                    if (!this.ConfigDevice.DeviceType.Equals(null))
                    {
                        this.CreateDevice();
                    }
                    else
                    {
                        throw new MessageException(Resources.DeviceInitializationFailed);
                    }
                }

                sw.Stop();
                sw.Start();
                GlobalGalviren.ShowProgress(8);

                // Sale readiness is tested only for fiscal bills. When the device is not ready,
                // its event text becomes the Sale answer and nothing is printed.
                if (!TestDeviceReady(false, !deviceBill.NonFiscal))
                {
                    deviceBill.ReturnedAnswerCollection.Add(new odpoved(Command.Sale, this.DeviceState.EventText));
                    return;
                }

                GlobalGalviren.ShowProgress(9);

                sw.Stop();
                sw.Start();
                // Before-sale commands run first, and their answers are added to the bill before
                // the sale's own answer.
                this.ExecuteCommands(deviceBill, true, true, sourceServerType);

                GlobalGalviren.ShowProgress(10);
                sw.Stop();
                sw.Start();
                // The port is opened for the sale, and the finally block closes it on every path.
                if (!this.PortOpen)
                {
                    this.PortOpen = true;
                }
                if (!deviceBill.NonFiscal)
                {
                    // The normal setting applies when not embedded, and the Embedded section's
                    // setting when embedded. Non-fiscal bills never open the drawer here.
                    if (GlobalGalviren.Config.OpenDrawerBeforeSale && GlobalGalviren.Embedded == false || GlobalGalviren.Config.Embedded.OpenDrawerBeforeSale && GlobalGalviren.Embedded == true)
                    {
                        this.OpenDrawerWithPrinter();
                    }
                }
                GlobalGalviren.ServerManager.LogAction(Resources.BillPrintingStarted);
                // Counting the answers before the sale lets the success branch tell whether the
                // driver added an answer of its own.
                int answersBeforeSale = deviceBill.ReturnedAnswerCollection.Count;
                bool sendBillRetVal = this.OutputDriver.SendBill(deviceBill);
                sw.Stop();
                TimeSpan sendBillTs = sw.Elapsed;

                sw.Start();
                GlobalGalviren.ShowProgress(87);
                if (!sendBillRetVal)
                {
                    // On failure at least one answer must be an error. With no answers a
                    // BillPrintingFailed answer is added; otherwise the first answer is flagged if
                    // none is already flagged.
                    string defMessage = Resources.BillPrintingFailed;
                    if (deviceBill.ReturnedAnswerCollection.Count == 0)
                    {
                        deviceBill.ReturnedAnswerCollection.Add(new odpoved(Command.Sale, defMessage));
                    }
                    else
                    {
                        if (!deviceBill.ReturnedAnswerCollection.Any(x => x.IsError))
                        {
                            deviceBill.ReturnedAnswerCollection[0].IsError = true;
                        }
                    }

                    // The first error message, or BillPrintingFailed if it is empty, becomes the
                    // device state at Error level.
                    string returnedMessage = (from x in deviceBill.ReturnedAnswerCollection
                                              where x.IsError
                                              select x.Message).FirstOrDefault();
                    if (string.IsNullOrEmpty(returnedMessage))
                    {
                        returnedMessage = Resources.BillPrintingFailed;
                    }

                    this.DeviceState.SetState(returnedMessage, TraceEventType.Error);
                }
                else
                {
                    retValue = true;
                    
                    // Bill number and sale date from the driver are kept only where the table
                    // allows reading them. Otherwise the number becomes 0 and the date the current
                    // time; a CashPrinter, for example, gets 0 and the current time.
                    deviceBill.NewBillNo = this.IsFunctionAllow(Operation.ReadLastBillNo) ? deviceBill.NewBillNo : 0;
                    sw.Stop();
                    sw.Start();
                    sw.Stop();
                    sw.Start();
                    deviceBill.NewBillSaleDate = this.IsFunctionAllow(Operation.ReadLastBillDate) ? deviceBill.NewBillSaleDate : System.DateTime.Now;
                    sw.Stop();
                    sw.Start();
                    // A success answer carrying the date and number is added only when the caller
                    // asked for an answer and the driver added nothing for the sale itself
                    // (before-sale commands may already have answered).
                    if (deviceBill.RerutnAnswer)
                    {
                        if (deviceBill.ReturnedAnswerCollection.Count == answersBeforeSale)
                        {
                            deviceBill.ReturnedAnswerCollection.Add(new odpoved(Command.Sale, deviceBill.NewBillSaleDate, deviceBill.NewBillNo));
                        }
                    }
                    // After-sale commands run only when the sale succeeded, and their answers
                    // follow the sale's answer.
                    this.ExecuteCommands(deviceBill, true, false, sourceServerType);
                    if (!deviceBill.NonFiscal)
                    {
                        // An automatic copy of the last bill follows fiscal sales when the
                        // applicable setting asks for it, and CopyLastBill checks its own
                        // capability first.
                        if (GlobalGalviren.Config.PrintCopyLastBillAuto && GlobalGalviren.Embedded == false || GlobalGalviren.Config.Embedded.PrintCopyLastBillAuto && GlobalGalviren.Embedded == true)
                        {
                            this.CopyLastBill(false);
                        }
                    }
                    GlobalGalviren.ShowProgress(98);
                }
                return;
            }
            catch (Exception ex)
            {
                // Any exception is reported without a message box. An answer joining
                // BillPrintingFailed with the exception text is added only when the caller asked
                // for answers.
                this.HandleException(ex, false);
                if (deviceBill != null && deviceBill.RerutnAnswer)
                {
                    deviceBill.ReturnedAnswerCollection.Add(new odpoved(Command.Sale, Resources.BillPrintingFailed + ". " + ex.Message));
                }
                return;
            }
            finally
            {
                // The port is closed on every path, including the early return when the device is
                // not ready.
                if (this.PortOpen)
                {
                    this.PortOpen = false;
                }
            }
        }

        /// <summary>
        /// Runs the bill's commands in order and adds the collected answers to the bill in one step
        /// at the end. For a bill sale only commands whose BeforeSale matches isBeforeSale run,
        /// which is how SendBill splits them around the sale with two calls.
        /// </summary>
        public void ExecuteCommands(Bill bill, bool isFromBillSale, bool isBeforeSale, ListeningServerType sourceServerType)
        {
            AnswerCollection answers = new AnswerCollection();
            foreach (var item in bill.Commands)
            {
                if (!item.Equals(null))
                {
                    // Commands that belong to the other phase of the sale are skipped.
                    if (isFromBillSale && item.BeforeSale != isBeforeSale)
                    {
                    }
                    else
                    {
                        odpoved answ = this.ExecuteCommand(item, sourceServerType);
                        if (answ != null && item != null)
                        {
                            // An answer is kept when the command asks for one, or when the
                            // commands do not come from a sale and the source is not the file
                            // server. For example, a standalone command from another server keeps
                            // its answer with Answer false, but from the file server it drops it.
                            if (item.Answer||!isFromBillSale && sourceServerType != ListeningServerType.FileServer)
                            {
                                answers.Add(answ);
                            }
                        }
                    }
                }
            }
            answers.HandleMessage(false);
            bill.ReturnedAnswerCollection.AddRange(answers);
        }

        /// <summary>
        /// Maps one command to the matching method and returns its answer. The result is null for
        /// DisposeDriver, for commands without a case, and whenever the called method returns null.
        /// </summary>
        public odpoved ExecuteCommand(CommandDef cmd, ListeningServerType sourceServerType)
        {
            try
            {
                Command command = cmd.Command;

                if (command.Equals(null))
                {
                    return null;
                }

                // Commands that carry a CommandAttribute are logged by title before they run,
                // except DisplaySaleItem.
                CommandAttribute att = GlobalGalviren.GetAtt<CommandAttribute>(cmd.Command) as CommandAttribute;
                if (att != null && command != Command.DisplaySaleItem)
                {
                    GlobalGalviren.ServerManager.LogAction(string.Format(Resources.CommandInProgress, att.Title));
                }

                switch (command)
                {
                    case Command.DayReport:
                        return DayReport(false, false);

                    case Command.MonthReport:
                        return MonthReport(false, false);

                    case Command.None:
                        return new odpoved(command, DateTime.Now, Resources.NotSupportedCommand);

                    case Command.OpenDrawer:
                        return OpenDrawerWithPrinter();

                    case Command.PrintCopyBill:
                        return CopyLastBill(false);

                    case Command.XReport:
                        return XReport(false);

                    // CheckState writes the .xstt file only when the request came from the file
                    // server, and it tests sale readiness too.
                    case Command.CheckState:
                        return CreateCheckStateFile(cmd, sourceServerType == ListeningServerType.FileServer, false, this);

                    // CheckState2 never writes the file, whatever the source.
                    case Command.CheckState2:
                        return CreateCheckStateFile(cmd, false, false, this);

                    // CheckPrintState writes the file like CheckState but skips the sale-readiness
                    // part of the test.
                    case Command.CheckPrintState:
                        return CreateCheckStateFile(cmd, sourceServerType == ListeningServerType.FileServer, true, this);

                    case Command.ServerStart:
                        return GlobalGalviren.ServerManager.StartServer();

                    case Command.ServerStop:
                        return GlobalGalviren.ServerManager.StopServer();

                    case Command.AppExit:
                        return GlobalGalviren.AppExit();

                    case Command.AppMax:
                        return GlobalGalviren.AppMax();

                    case Command.DisplayClear:
                        return DisplayClear();

                    case Command.DisplayRunDemo:
                        return DisplayRunDemo();

                    case Command.DisplayShowText:
                        GlobalGalviren.ServerManager.LogAction(string.Format(Resources.DisplayTextInProgress, cmd.DisplayText));
                        return DisplayShowText(cmd.DisplayPosition, cmd.DisplayText);

                    case Command.CashIn:
                        GlobalGalviren.ServerManager.LogAction(string.Format(Resources.CashInInProgress, cmd.DecValue, cmd.DisplayText));
                        return CashIn(cmd.DecValue, cmd.DisplayText, cmd.MediumOfPayment);

                    case Command.CashOut:
                        GlobalGalviren.ServerManager.LogAction(string.Format(Resources.CashOutInProgress, cmd.DecValue, cmd.DisplayText));
                        return CashOut(cmd.DecValue, cmd.DisplayText, cmd.MediumOfPayment);

                    case Command.DisplayTotal:
                        return DisplayData(cmd);

                    case Command.DisplaySaleItem:
                        return DisplayData(cmd);

                    case Command.LoadJournal:
                        return new odpoved(Command.LoadJournal, Resources.NotSupportedCommand);

                    case Command.RunJournalApp:
                        return new odpoved(Command.RunJournalApp, Resources.NotSupportedCommand);

                    case Command.ClearJournal:
                        return new odpoved(Command.ClearJournal, Resources.NotSupportedCommand);

                    case Command.PrintCopyDocument:
                        GlobalGalviren.ShowProgress(8);
                        return CopyDocument(cmd);

                    case Command.GetVersion:
                        // GetVersion contacts no device and answers with an empty message.
                        return new odpoved("", Command.GetVersion);

                    case Command.ExportJournalToExternDevice:
                        return ExportJournalToExternDevice(false, false);

                    case Command.GetJournalMemoryState:
                        return GetJournalMemoryState(false);

                    case Command.CopyDayReport:
                        return CopyDayReport(cmd);

                    case Command.CopyMonthReport:
                        return CopyMonthReport(cmd);

                    case Command.GetLastBillNo:
                        return GetLastBillNo(cmd);

                    case Command.IsDrawerOpened:
                        return IsDrawerOpened(cmd);

                    case Command.SetDateTime:
                        return this.SetDateTime(cmd);

                    case Command.EET:
                        return this.SendEETData(cmd);

                    // DisposeDriver is answered with null, which ExecuteCommands drops, and no
                    // driver method is called.
                    case Command.DisposeDriver:
                        {
                            return null;
                        }

                    case Command.PrintIntervalReport:
                        // The command text is parsed into an IntervalReport before the capability
                        // check runs, so a parse error ends in the catch below.
                        return this.PrintIntervalReport(IntervalReport.FromGalvirenXmlCommand(cmd.CommandText), false);

                    case Command.ConfirmInspectionRequest:
                        {
                            return this.ConfirmInspectionRequest(false);
                        }

                    case Command.PAY:
                        {
                            return this.PayExecute(cmd);
                        }

                    default:
                        {
                            return null;
                        }
                }
            }
            catch (Exception ex)
            {
                // An exception from any handler is reported, logged and turned into an answer
                // carrying its message.
                this.HandleException(ex, false);
                GlobalGalviren.ServerManager.LogAction(ex.Message);
                return new odpoved(cmd.Command, ex.Message);
            }
        }

        /// <summary>
        /// Zjistí stav serveru a zařízení. Vytvoří XML s informacemi.
        /// </summary>
        /// <param name="createSttFile">Jestli se má zároveň vytvořit i soubor .xstt.</param>
        /// <param name="outputDevice">Zařízení.</param>
        /// <returns></returns>
        public odpoved CreateCheckStateFile(CommandDef cmd, bool createSttFile, bool controlForNonFiscalPrinting, OutputDevice outputDevice)
        {
            GlobalGalviren.ServerManager.LogAction(Resources.CreateCheckStateFile);

            // Error is the starting level, and it remains when the servers are stopped outside
            // embedded mode.
            TraceEventType type = TraceEventType.Error;

            bool isServerRunning = GlobalGalviren.AllServersAreRunning;
            bool deviceIsReady = false;
            string deviceMessage = "";

            // The device is tested only when all servers run or the app is embedded. Otherwise
            // readiness stays false and the message says the server is stopped.
            if (isServerRunning || GlobalGalviren.Embedded)
            {
                deviceIsReady = outputDevice.TestDeviceReady(false, !controlForNonFiscalPrinting);
                if (!deviceIsReady)
                {
                    deviceMessage = outputDevice.DeviceState.EventText;

                    if (string.IsNullOrEmpty(deviceMessage))
                    {
                        deviceMessage = Resources.DeviceStateTestFailed;
                    }

                    // A connected device that is not ready to sell is a Warning, and any other
                    // failure is an Error.
                    type = outputDevice.DeviceState.DeviceConnected && !outputDevice.DeviceState.DeviceReadyToSale ? TraceEventType.Warning : TraceEventType.Error;
                }
                else
                {
                    type = TraceEventType.Information;
                }
            }
            else
            {
                deviceMessage = Resources.MSS_ServerStopped;
            }
            string appVersion = GlobalGalviren.GalvirenVersion;
            // The file is written only outside embedded mode and when asked for. Its chyba element
            // is true when either the device or the servers are not ready.
            if (GlobalGalviren.Embedded == false && createSttFile)
            {
                XElement doc = new XElement("dsStav",
                            new XElement("stav",
                            new XElement("server", isServerRunning),
                            new XElement("zariadenie", deviceIsReady),
                            new XElement("popis", deviceMessage),
                            new XElement("cas", System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")),
                            new XElement("verzia", appVersion),
                            new XElement("chyba", !deviceIsReady || !isServerRunning)));
                // The file keeps the name of the command file, with only its extension changed to
                // .xstt. It is written with code page 1250, as its XML header says. An existing file
                // is overwritten.
                StreamWriter writer = new StreamWriter(cmd.commandFile.FullName.Replace(cmd.commandFile.Extension, ".xstt"), false, System.Text.Encoding.GetEncoding(1250));
                string fileContent = doc.ToString(SaveOptions.DisableFormatting);
                const string prefix = "<?xml version=\"1.0\" encoding=\"windows-1250\"?>\n";
                // XElement.ToString writes no declaration, so the windows-1250 header is prefixed,
                // and this check keeps it from being added twice.
                if (fileContent.IndexOf("<?xml") < 0)
                {
                    fileContent = prefix + fileContent;
                }
                writer.Write(fileContent);
                writer.Close();
            }

            // The answer carries the same server and device flags, message and level as the file,
            // so callers without the file get the same information.
            return new odpoved
            {
                ServerIsOn = isServerRunning,
                DeviceIsReady = deviceIsReady,
                EventType = type,
                Message = deviceMessage,
                Command = cmd.Command
            };
        }

        public string GetDeviceName()
        {
            // Telbetec registers are named by their cash model; all other devices by their device
            // type.
            if (ConfigDevice.DeviceType == DeviceType.TelbetecReg)
            {
                return Tools.ComponentModel.Design.EnumTypeConverter.GetDescription(ConfigDevice.ConfigReqTelbetec.CashType);
            }
            return Tools.ComponentModel.Design.EnumTypeConverter.GetDescription(ConfigDevice.DeviceType);
        }

        #endregion

        #region Other methods

        /// <summary>
        /// Prints a day report, or with isCopy a copy of the last one, after a readiness test
        /// without the sale check. showMessage adds a confirmation question and info boxes; without
        /// it the method only logs.
        /// </summary>
        public odpoved DayReport(bool isCopy, bool showMessage)
        {
            try
            {
                if (!TestDeviceReady(false, false))
                {
                    return new odpoved(Command.DayReport, DeviceState.EventText);
                }

                odpoved retVal = new odpoved("", Command.DayReport);

                // The copy path does no capability check of its own here, because CopyDayReport()
                // checks CopyDayReport itself.
                if (isCopy)
                {
                    bool dayReportCopyPrinted = CopyDayReport();
                    if (showMessage & dayReportCopyPrinted)
                    {
                        GlobalGalviren.GalvirenMsg.ShowInfoBox(Resources.DayReportCopyPrinted);
                    }
                    GlobalGalviren.ServerManager.LogAction(Resources.DayReportCopyPrinted);
                }
                else
                {
                    // Only the printing path checks Operation.DayReport, and a refusal returns a
                    // Warning answer before any question is asked.
                    if (!IsFunctionAllow(Operation.DayReport))
                    {
                        return new odpoved(Command.DayReport, Resources.DayReportNotSupported, TraceEventType.Warning);
                    }

                    if (showMessage && !GlobalGalviren.GalvirenMsg.ShowQuestionBox(Resources.DayReportQuestion))
                    {
                        return new odpoved(Command.DayReport, Resources.ActionStoppedByUser);
                    }

                    bool dayReportPrinted = false;
                    try
                    {
                        DayReportInfo reportInfo = OutputDriver.DayReport();
                        // A device that was connected but not ready to sell is tested again after
                        // the report, so DeviceState shows its state after the report.
                        if (DeviceState.DeviceConnected && !DeviceState.DeviceReadyToSale)
                        {
                            TestDeviceReady();
                        }
                        // A null report info counts as not printed.
                        dayReportPrinted = (reportInfo == null ? false : reportInfo.ReportPrinted);
                        if (!dayReportPrinted)
                        {
                            retVal = new odpoved(Command.DayReport, Resources.DayReportNotPrinted);
                        }
                        else
                        {
                            // Driver text gives an answer at the driver's level with the report
                            // number and closing time; without text the plain success answer is
                            // used. A missing ReportNo becomes 0 and a missing ClosedDay the
                            // current time.
                            if (!string.IsNullOrEmpty(reportInfo.RerortInfoText))
                            {
                                retVal = new odpoved("", Command.DayReport, reportInfo.ReportInfoType, reportInfo.RerortInfoText) { EventTypeApp = reportInfo.ReportInfoType, BillNo = reportInfo.ReportNo ?? 0, Time = reportInfo.ClosedDay ?? System.DateTime.Now };
                            }
                            else
                            {
                                retVal = new odpoved(Command.DayReport, reportInfo.ClosedDay ?? System.DateTime.Now, reportInfo.ReportNo ?? 0);
                            }
                        }

                        if (showMessage & dayReportPrinted)
                        {
                            GlobalGalviren.GalvirenMsg.ShowInfoBox(Resources.DayReportPrinted);
                        }
                        if (dayReportPrinted)
                        {
                            GlobalGalviren.ServerManager.LogAction(Resources.DayReportPrinted);
                        }
                    }
                    catch (MessageException ex)
                    {
                        // A MessageException from the driver returns an answer at the exception's
                        // level and also shows a balloon tip. The printed message and log line
                        // appear only if dayReportPrinted was already set.
                        if (showMessage & dayReportPrinted)
                        {
                            GlobalGalviren.GalvirenMsg.ShowInfoBox(Resources.DayReportPrinted + " " + ex.Message);
                        }
                        if (dayReportPrinted)
                        {
                            GlobalGalviren.ServerManager.LogAction(Resources.DayReportPrinted);
                        }
                        HandleException(ex, showMessage);
                        GlobalGalviren.GalvirenNotifyIcon.ShowBalloonTip(ex.Message, ToolTipIcon.Warning);
                        return new odpoved("", Command.DayReport, ex.EventTypeApp, ex.Message) { EventTypeApp = ex.EventTypeApp };
                    }
                    finally
                    {
                        // The port is closed however the report ends, including after a
                        // MessageException.
                        PortOpen = false;
                    }
                }
                return retVal;
            }
            catch (Exception ex)
            {
                HandleException(ex, showMessage);
                return new odpoved(Command.DayReport, ex.Message);
            }
        }

        /// <summary>
        /// Follows the same flow as DayReport for month reports. Among the type tables only
        /// IsPossibleEuro can allow MonthReport, and only for cash types outside the three newer
        /// models.
        /// </summary>
        public odpoved MonthReport(bool isCopy, bool showMessage)
        {
            try
            {
                if (!TestDeviceReady(false, false))
                {
                    return new odpoved(Command.MonthReport, DeviceState.EventText);
                }

                odpoved retVal = new odpoved("", Command.MonthReport);

                if (isCopy)
                {
                    bool monthReportCopyPrinted = CopyMonthReport();
                    if (showMessage & monthReportCopyPrinted)
                    {
                        GlobalGalviren.GalvirenMsg.ShowInfoBox(Resources.MonthReportCopyPrinted);
                    }
                    GlobalGalviren.ServerManager.LogAction(Resources.MonthReportCopyPrinted);
                }
                else
                {
                    if (!IsFunctionAllow(Operation.MonthReport))
                    {
                        return new odpoved(Command.MonthReport, Resources.MonthReportNotSupported, TraceEventType.Warning);
                    }
                    if (showMessage && !GlobalGalviren.GalvirenMsg.ShowQuestionBox(Resources.MonthReportQuestion))
                    {
                        return new odpoved(Command.MonthReport, Resources.ActionStoppedByUser);
                    }
                    bool monthReportPrinted = false;
                    try
                    {
                        // The device is retested and the answer is built the same way as for the
                        // day report, with ReportNo and ClosedDay falling back to 0 and the
                        // current time.
                        MonthReportInfo reportInfo = OutputDriver.MonthReport();
                        if (DeviceState.DeviceConnected && !DeviceState.DeviceReadyToSale)
                        {
                            TestDeviceReady();
                        }
                        monthReportPrinted = (reportInfo == null ? false : reportInfo.ReportPrinted);
                        if (!monthReportPrinted)
                        {
                            retVal = new odpoved(Command.MonthReport, Resources.MonthReportNotPrinted);
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(reportInfo.RerortInfoText))
                            {
                                retVal = new odpoved("", Command.MonthReport, reportInfo.ReportInfoType, reportInfo.RerortInfoText) { EventTypeApp = reportInfo.ReportInfoType, BillNo = reportInfo.ReportNo ?? 0, Time = reportInfo.ClosedDay ?? System.DateTime.Now };
                            }
                            else
                            {
                                retVal = new odpoved(Command.MonthReport, reportInfo.ClosedDay ?? System.DateTime.Now, reportInfo.ReportNo ?? 0);
                            }
                        }

                        if (showMessage & monthReportPrinted)
                        {
                            GlobalGalviren.GalvirenMsg.ShowInfoBox(Resources.MonthReportPrinted);
                        }
                        if (monthReportPrinted)
                        {
                            GlobalGalviren.ServerManager.LogAction(Resources.MonthReportPrinted);
                        }
                    }
                    catch (MessageException ex)
                    {
                        if (showMessage & monthReportPrinted)
                        {
                            GlobalGalviren.GalvirenMsg.ShowInfoBox(Resources.MonthReportPrinted + " " + ex.Message);
                        }
                        if (monthReportPrinted)
                        {
                            GlobalGalviren.ServerManager.LogAction(Resources.MonthReportPrinted);
                        }
                        HandleException(ex, showMessage);
                        GlobalGalviren.GalvirenNotifyIcon.ShowBalloonTip(ex.Message, ToolTipIcon.Warning);
                        return new odpoved("", Command.MonthReport, ex.EventTypeApp, ex.Message) { EventTypeApp = ex.EventTypeApp };
                    }
                    finally
                    {
                        this.PortOpen = false;
                    }
                }
                return retVal;
            }
            catch (Exception ex)
            {
                HandleException(ex, showMessage);
                return new odpoved(Command.MonthReport, ex.Message);
            }
        }

        /// <summary>
        /// Returns true when the driver's copy call did not throw. A refused capability returns
        /// false without touching the port, and exceptions are logged, reported and swallowed.
        /// </summary>
        private bool CopyDayReport()
        {
            bool retVal = false;
            try
            {
                if (IsFunctionAllow(Operation.CopyDayReport))
                {
                    this.GetUseDevice();
                    if (!this.PortOpen)
                    {
                        this.PortOpen = true;
                    }
                    this.OutputDriver.CopyLastDayReport();
                    retVal = true;
                }
                else
                {
                    retVal = false;
                }
            }
            catch (Exception ex)
            {
                GlobalGalviren.ServerManager.LogAction(ex.Message);
                HandleException(ex, false);
            }
            finally
            {
                // The port is closed whether the copy ran, was refused or failed.
                this.PortOpen = false;
            }
            return retVal;
        }

        /// <summary>
        /// Every type table refuses CopyMonthReport, so only the POS server client path can let
        /// this copy through; otherwise it returns false.
        /// </summary>
        private bool CopyMonthReport()
        {
            bool retVal = false;
            try
            {
                if (IsFunctionAllow(Operation.CopyMonthReport))
                {
                    this.GetUseDevice();
                    if (!this.PortOpen)
                    {
                        this.PortOpen = true;
                    }
                    this.OutputDriver.CopyLastMonthReport();
                    retVal = true;
                }
                else
                {
                    retVal = false;
                }
            }
            catch (Exception ex)
            {
                GlobalGalviren.ServerManager.LogAction(ex.Message);
                HandleException(ex, false);
            }
            finally
            {
                this.PortOpen = false;
            }
            return retVal;
        }

        /// <summary>
        /// Checks the capability, then readiness, then asks the driver for the copy. There is no
        /// catch, so driver exceptions reach the caller, where SendBill and ExecuteCommand turn
        /// them into answers, and the finally block still closes the port.
        /// </summary>
        public odpoved CopyLastBill(bool showMessage)
        {
            try
            {
                if (IsFunctionAllow(Operation.CopyLastBill))
                {
                    if (!TestDeviceReady(false, false))
                    {
                        return new odpoved(Command.PrintCopyBill, DeviceState.EventText);
                    }

                    this.GetUseDevice();
                    if (!this.PortOpen)
                    {
                        this.PortOpen = true;
                    }
                    this.OutputDriver.CopyLastBill();
                    GlobalGalviren.ServerManager.LogAction(Resources.CommandPrintCopyBill);
                    this.PortOpen = false;
                    return new odpoved("", Command.PrintCopyBill);
                }
                else
                {
                    return new odpoved(Command.PrintCopyBill, Resources.CommandPrintCopyBillNotSupported, TraceEventType.Warning);
                }
            }
            finally
            {
                this.PortOpen = false;
            }
        }

        /// <summary>
        /// Validates and parses the command, then hands over to the typed CopyDocument overload.
        /// The progress display is set to 8 before printing and reset to 0 on every exit.
        /// </summary>
        public odpoved CopyDocument(CommandDef command)
        {
            try
            {
                if (!IsFunctionAllow(Operation.CopyDocument))
                {
                    return new odpoved(Command.PrintCopyDocument, Resources.NotSupportedCommand, TraceEventType.Warning);
                }
                if (command == null || command.CommandText == null || command.Command != Command.PrintCopyDocument)
                {
                    return new odpoved(Command.PrintCopyDocument, Resources.CommandPrintCopyDocumentFormatError);
                }
                string commandText = command.CommandText;
                // The text is split on '_' with empty parts dropped. The third part is the
                // document type, the fourth a date, and for bills a fifth part gives the bill
                // number; the first two parts are not read.
                string[] args = commandText.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                if (args.Length < 4)
                {
                    return new odpoved(Command.PrintCopyDocument, String.Format(Resources.CommandPrintCopyDocumentArgumentFormatError, commandText));
                }
                int documentType = 0;
                DateTime date = DateTime.Now;
                int billNo = 0;
                // DateTime.TryParse uses the current culture, so the accepted date format follows
                // the machine's settings. billNo stays 0 for documents other than bills.
                if (!Int32.TryParse(args[2], out documentType) || !DateTime.TryParse(args[3], out date))
                {
                    return new odpoved(Command.PrintCopyDocument, String.Format(Resources.CommandPrintCopyDocumentArgumentFormatError, commandText));
                }
                // A bill copy needs at least five parts. For example, four parts with the Bill
                // type value in the third part are rejected as a format error.
                if (documentType == (int)DocumentType.Bill)
                {
                    if (args.Length < 5)
                    {
                        return new odpoved(Command.PrintCopyDocument, String.Format(Resources.CommandPrintCopyDocumentArgumentFormatError, commandText));
                    }
                    if (!Int32.TryParse(args[4], out billNo))
                    {
                        return new odpoved(Command.PrintCopyDocument, String.Format(Resources.CommandPrintCopyDocumentArgumentFormatError, commandText));
                    }
                }
                GlobalGalviren.ShowProgress(8);
                GlobalGalviren.ServerManager.LogAction(Resources.CommandPrintCopyBillStarted);
                return this.CopyDocument(documentType, date, billNo);
            }
            finally
            {
                // The progress reset and the done log line also run after early format errors.
                GlobalGalviren.ShowProgress(0);
                GlobalGalviren.ServerManager.LogAction(Resources.CommandPrintCopyBillDone);
            }
        }

        /// <summary>
        /// Capability and readiness are checked before the port is opened. Exceptions, including
        /// NotSupportedCommand for any type other than FM4000, are not caught here and reach the
        /// caller, and the finally block still closes the port.
        /// </summary>
        public odpoved CopyDocument(int documentType, DateTime date, int billNo)
        {
            try
            {
                if (!IsFunctionAllow(Operation.CopyDocument))
                {
                    return new odpoved(Command.PrintCopyDocument, Resources.NotSupportedCommand, TraceEventType.Warning);
                }
                if (!TestDeviceReady(false, false))
                {
                    return new odpoved(Command.PrintCopyDocument, DeviceState.EventText);
                }

                this.GetUseDevice();

                if (!this.PortOpen)
                {
                    this.PortOpen = true;
                }
                // The document copy is sent only to an FM4000, through its FM4000Comm driver.
                if (this.GetUseDevice() == DeviceType.FM4000)
                {
                    (this.OutputDriver as FMTelralix.FM4000Comm).PrintCopyDocument((DocumentType)documentType, date, billNo);
                }
                else
                {
                    throw new MessageException(Resources.NotSupportedCommand);
                }

                GlobalGalviren.ServerManager.LogAction(Resources.CommandPrintCopyDocument);
                this.PortOpen = false;
                return new odpoved("", Command.PrintCopyDocument);
            }
            finally
            {
                this.PortOpen = false;
            }
        }
        
        /// <summary>
        /// Checks the capability, then readiness, then asks the optional question, then prints.
        /// Questions and boxes are skipped in embedded mode, and the outer catch reports the
        /// exception and returns its message.
        /// </summary>
        public odpoved XReport(bool showMessage)
        {
            try
            {
                if (!IsFunctionAllow(Operation.XReport))
                {
                    return new odpoved(Command.XReport, Resources.CommandXReportNotSupported, TraceEventType.Warning);
                }
                if (!TestDeviceReady(false, false))
                {
                    return new odpoved(Command.XReport, DeviceState.EventText);
                }
                // A user who cancels gets a Warning answer, and the port is never opened.
                if (showMessage && !GlobalGalviren.Embedded && !GlobalGalviren.GalvirenMsg.ShowQuestionBox(Resources.XReportQuestion))
                {
                    return new odpoved(Command.XReport, Resources.ActionStoppedByUser, TraceEventType.Warning);
                }
                if (!this.PortOpen)
                {
                    this.PortOpen = true;
                }
                try
                {
                    bool isPrinted = this.OutputDriver.XReport();
                    if (showMessage & isPrinted && !GlobalGalviren.Embedded)
                    {
                        GlobalGalviren.GalvirenMsg.ShowInfoBox(Resources.XReportPrinted);
                    }
                    if (isPrinted)
                    {
                        GlobalGalviren.ServerManager.LogAction(Resources.CommandXReport);
                    }
                }
                catch (MessageException ex)
                {
                    // A MessageException from the driver is treated as a printed report with a
                    // note: the X report and the message are logged, a balloon tip shows, and a
                    // Warning answer is returned.
                    if (showMessage && !GlobalGalviren.Embedded)
                    {
                        GlobalGalviren.GalvirenMsg.ShowInfoBox(Resources.XReportPrinted + " " + ex.Message);
                    }
                    GlobalGalviren.ServerManager.LogAction(Resources.CommandXReport);
                    GlobalGalviren.ServerManager.LogAction(ex.Message);
                    GlobalGalviren.GalvirenNotifyIcon.ShowBalloonTip(ex.Message, ToolTipIcon.Warning);
                    return new odpoved("", Command.XReport, TraceEventType.Warning, ex.Message);
                }
                finally
                {
                    this.PortOpen = false;
                }

                return new odpoved("", Command.XReport);
            }
            catch (Exception ex)
            {
                HandleException(ex, showMessage && !GlobalGalviren.Embedded);
                return new odpoved(Command.XReport, ex.Message);
            }
        }

        /// <summary>
        /// The command text is split on ';', and the second part, if present, is converted with the
        /// current time passed as the default. With only one part, or a null result, the device
        /// gets the current time.
        /// </summary>
        public odpoved SetDateTime(CommandDef cmd)
        {
            DateTime? dd = DateTime.Now;
            List<string> cList = GlobalGalviren.SplitToString(cmd.CommandText, ";");
            if (cList.Count > 1)
            {
                dd = GlobalGalviren.ConvertToDateTime(cList[1], null, dd);
            }
            return this.SetDateTime(dd ?? DateTime.Now);
        }

        /// <summary>
        /// Unlike most methods, the readiness test runs only after a failure, to separate a device
        /// problem from a command error. If the device is not ready its event text is returned,
        /// otherwise the original exception's message.
        /// </summary>
        public odpoved SetDateTime(DateTime dateTime)
        {
            try
            {
                if (!IsFunctionAllow(Operation.SetTime))
                {
                    return new odpoved(Command.SetDateTime, Resources.NotSupportedCommand, TraceEventType.Warning);
                }
                // The driver is built on demand. If CreateDevice fails, OutputDriver stays null
                // and the next line ends in the catch below.
                if (OutputDriver == null) CreateDevice();
                this.OutputDriver.SetTime(dateTime);
                GlobalGalviren.ServerManager.LogAction(string.Format(Resources.DateTimeSet, dateTime.ToString("dd.MM.yyyy HH:mm:ss")));
                return new odpoved("", Command.SetDateTime);
            }
            catch (Exception exInner)
            {
                // The nested try keeps an exception thrown by the readiness test itself from
                // escaping; it is reported and returned as an answer too.
                try
                {
                    if (!TestDeviceReady(false, false))
                    {
                        return new odpoved(Command.SetDateTime, DeviceState.EventText);
                    }
                    this.HandleException(exInner, false);
                    return new odpoved(Command.SetDateTime, exInner.Message);
                }
                catch (Exception ex)
                {
                    this.HandleException(ex, false);
                    return new odpoved(Command.SetDateTime, ex.Message);
                }
            }
            finally
            {
                this.PortOpen = false;
            }
        }

        /// <summary>
        /// Follows the same pattern as SetDateTime: capability check, driver built on demand, and
        /// the readiness test only after a failure. The driver is used as EETOnline.
        /// </summary>
        public odpoved SendEETData(CommandDef cmd)
        {
            try
            {
                if (!IsFunctionAllow(Operation.EET))
                {
                    return new odpoved(Command.EET, Resources.NotSupportedCommand, TraceEventType.Warning);
                }
                if (OutputDriver == null) CreateDevice();
                EETData eetAnswer = (this.OutputDriver as EETOnline).SendEETData(cmd.EETData, false);
                // A null or zero ErrorType counts as success and attaches the EET data. Any other
                // value returns only the error message, without the data.
                if (eetAnswer.ErrorType == null || eetAnswer.ErrorType == 0)
                {
                    return new odpoved("", Command.EET) { EETData = eetAnswer };
                }
                else
                {
                    return new odpoved(Command.EET, eetAnswer.ErrorMessage);
                }
            }
            catch (Exception exInner)
            {
                try
                {
                    if (!TestDeviceReady(false, false))
                    {
                        return new odpoved(Command.EET, DeviceState.EventText);
                    }
                    this.HandleException(exInner, false);
                    return new odpoved(Command.EET, exInner.Message);
                }
                catch (Exception ex)
                {
                    this.HandleException(ex, false);
                    return new odpoved(Command.EET, ex.Message);
                }
            }
            finally
            {
                this.PortOpen = false;
            }
        }

        /// <summary>
        /// Follows the same pattern as SendEETData, with the driver used through ITerminal. Among
        /// the type tables, PAY is allowed for FiskalPRO, FiskalPROTerminal, PayFiskalPRO,
        /// PayTermEcr and PayTermEcrTB.
        /// </summary>
        public odpoved PayExecute(CommandDef cmd)
        {
            try
            {
                if (!IsFunctionAllow(Operation.PAY))
                {
                    return new odpoved(Command.PAY, Resources.NotSupportedCommand, TraceEventType.Warning);
                }

                if (OutputDriver == null) CreateDevice();
                PayData payData = (this.OutputDriver as ITerminal).PayExecute(cmd.PayData);
                if (payData.ErrorType == null || payData.ErrorType == 0)
                {
                    return new odpoved("", Command.PAY) { PayData = payData };
                }
                else
                {
                    // Unlike the EET answer, a failed payment still carries the PayData returned
                    // by the terminal.
                    return new odpoved(Command.PAY, payData.ErrorMessage) { PayData = payData };
                }
            }
            catch (Exception exInner)
            {
                try
                {
                    if (!TestDeviceReady(false, false))
                    {
                        return new odpoved(Command.PAY, DeviceState.EventText);
                    }
                    this.HandleException(exInner, false);
                    return new odpoved(Command.PAY, exInner.Message);
                }
                catch (Exception ex)
                {
                    this.HandleException(ex, false);
                    return new odpoved(Command.PAY, ex.Message);
                }
            }
            finally
            {
                this.PortOpen = false;
            }
        }

        /// <summary>
        /// Otvorí pokladničnú zásuvku.
        /// </summary>
        /// <returns></returns>
        public odpoved OpenDrawerWithPrinter()
        {
            try
            {
                if (!IsFunctionAllow(Operation.OpenCashDrawer))
                {
                    return new odpoved(Command.OpenDrawer, Resources.NotSupportedCommand, TraceEventType.Warning);
                }
                // The driver is built on demand, and after a failure the readiness test decides
                // whether the device state or the exception message becomes the answer.
                if (OutputDriver == null) CreateDevice();
                this.OutputDriver.OpenCashDrawer();
                GlobalGalviren.ServerManager.LogAction(Resources.CommandOpenDrawer);
                return new odpoved("", Command.OpenDrawer);
            }
            catch (Exception exInner)
            {
                try
                {
                    if (!TestDeviceReady(false, false))
                    {
                        return new odpoved(Command.OpenDrawer, DeviceState.EventText);
                    }
                    this.HandleException(exInner, false);
                    return new odpoved(Command.OpenDrawer, exInner.Message);
                }
                catch (Exception ex)
                {
                    this.HandleException(ex, false);
                    return new odpoved(Command.OpenDrawer, ex.Message);
                }
            }
            finally
            {
                this.PortOpen = false;
            }
        }

        /// <summary>
        /// Zistí či je zariadenie pripravené a zároveň otestuje zariadenie.
        /// </summary>
        public void TestDeviceReadyThrowEx(bool notForSale)
        {
            TestDeviceReady();
            // Throws when the device is not connected, or when it is not ready to sell unless
            // notForSale is set. The exception carries the state's event text and level.
            if (!this.DeviceState.DeviceConnected || (!notForSale && !this.DeviceState.DeviceReadyToSale))
            {
                throw new MessageException(this.DeviceState.EventText, this.DeviceState.EventType);
            }
        }

        /// <summary>
        /// Zistí či je zariadenie pripravené a zároveň otestuje zariadenie.
        /// </summary>
        public bool TestDeviceReady(bool showMsg, bool testForSale)
        {
            // The full test updates DeviceState first, and the result is read from it afterwards.
            // True needs a connected device, and also readiness to sell when testForSale is set.
            TestDeviceReady();
            if (this.DeviceState.DeviceConnected)
            {
                // When the device is connected but not ready to sell, only a sale test fails.
                // showMsg then shows the reason inside the DeviceStateTestOkButSale text.
                if (testForSale && !this.DeviceState.DeviceReadyToSale)
                {
                    if (showMsg)
                    {
                        GlobalGalviren.GalvirenMsg.ShowInfoBox(string.Format(Resources.DeviceStateTestOkButSale, this.DeviceState.EventText));
                    }
                    return false;
                }
                if (showMsg)
                {
                    GlobalGalviren.GalvirenMsg.ShowInfoBox(Resources.DeviceStateTestOk);
                }
                return true;
            }

            // An empty event text is replaced by DeviceStateTestFailed for the warning box.
            string message = this.DeviceState.EventText;

            if (string.IsNullOrEmpty(message))
            {
                message = Resources.DeviceStateTestFailed;
            }
            if (showMsg)
            {
                GlobalGalviren.GalvirenMsg.ShowWarningBox(message);
            }

            return false;
        }
        /// <summary>
        /// Testuje zariadenie.
        /// </summary>
        public void TestDeviceReady()
        {
            // Runs the test under lockTestDevice and stores the result in DeviceState instead of
            // throwing. The steps are the configuration check, building the driver if needed,
            // opening the port, the device and printer tests, and a server check outside embedded
            // mode.
            lock (this.lockTestDevice)
            {
                string message = "";
                try
                {
                    // DeviceType None throws at Error level, and the catch below records it in
                    // DeviceState.
                    if (this.ConfigDevice.DeviceType == DeviceType.None)
                    {
                        throw new MessageException(Resources.ConfigIssueNoDevice, TraceEventType.Error, false);
                    }

                    if (OutputDriver == null)
                    {
                        if (this.ConfigDevice.DeviceType != DeviceType.None)
                        {
                            this.CreateDevice();
                        }
                        else
                        {
                            message = Resources.DeviceNotInitiated;
                            this.DeviceState.SetState(message, TraceEventType.Error, false, false);
                        }
                    }

                    this.GetUseDevice();

                    if (!this.PortOpen)
                    {
                        if (this.ConfigDevice.DeviceType == DeviceType.TelbetecFP)
                        {
                            // TelbetecFP waits a configured delay before the port is opened.
                            Thread.Sleep(this.ConfigDevice.ConfigFPTelbetec.DelayBeforeOpenPort);
                        }

                        // Reading PortOpen back confirms the open. For types whose table refuses
                        // PortOpen the getter returns true, so this check passes for them.
                        this.PortOpen = true;
                        if (!this.PortOpen)
                        {
                            throw new MessageException(Resources.DeviceTestPortClosed, TraceEventType.Error, true);
                        }
                    }

                    // The device test and the printer test fail with the same
                    // DeviceStateTestFailed text at Error level.
                    if (!this.OutputDriver.TestDevice())
                    {
                        throw new MessageException(Resources.DeviceStateTestFailed, TraceEventType.Error, true);
                    }

                    if (!this.OutputDriver.TestPrinter())
                    {
                        throw new MessageException(Resources.DeviceStateTestFailed, TraceEventType.Error, true);
                    }

                    // Outside embedded mode, when no server is running, sales are reported as
                    // paused at Warning level even though device and printer passed.
                    if (!GlobalGalviren.Embedded && !GlobalGalviren.AnyServerIsRunning)
                    {
                        throw new MessageException(Resources.DeviceStateSalePaused, TraceEventType.Warning, true);
                    }

                    this.DeviceState.SetStateOk();

                    try
                    {
                        // The flag is cleared before the demo runs, so a failing demo is not
                        // retried on every test, and its error is only reported.
                        if (ShowDemoOnDisplay)
                        {
                            ShowDemoOnDisplay = false;
                            this.OutputDriver.DisplayRunDemo();
                        }
                    }
                    catch (Exception exInner)
                    {
                        HandleException(exInner, false);
                    }

                    return;
                }
                catch (Exception ex)
                {
                    this.HandleException(ex, false);
                    message = ex.Message;
                    // TraceEventType values grow as severity falls (Critical 1, Error 2, Warning
                    // 4, Information 8). So EventType < Warning selects Critical and Error
                    // MessageExceptions, which are stored like any other exception.
                    if (!(ex is MessageException) || (ex as MessageException).EventType < TraceEventType.Warning)
                    {
                        message = ex.Message;
                        // Exceptions other than MessageException get a wrapper text, the timeout
                        // text for TimeoutException and the general failure text otherwise, and
                        // are stored at Error level with both boolean arguments false.
                        if (!(ex is MessageException))
                        {
                            if (ex is TimeoutException)
                            {
                                message = string.Format(Resources.DeviceStateTestTimeout, ex.Message);
                            }
                            else
                            {
                                message = string.Format(Resources.DeviceStateTestFailedWithMessage, ex.Message);
                            }
                        }
                        this.DeviceState.SetState(message, TraceEventType.Error, false, false);
                    }
                    else
                    {
                        // Warning and milder MessageExceptions keep their own level. The last
                        // argument is true only for levels above Warning, that is Information and
                        // Verbose.
                        this.DeviceState.SetState(ex.Message, (ex as MessageException).EventType, true, (ex as MessageException).EventType > TraceEventType.Warning);
                    }

                    return;

                }
                finally
                {
                    // The port is closed after every test, whether it passed or failed.
                    this.PortOpen = false;
                }
            }
        }

        /// <summary>
        /// Passes port requests to the driver only for types whose capability allows PortOpen.
        /// Otherwise the getter reports true and the setter does nothing, so the open-if-closed
        /// checks elsewhere skip those types.
        /// </summary>
        private bool PortOpen
        {
            get
            {
                if (IsFunctionAllow(Operation.PortOpen))
                {
                    if (this.OutputDriver == null) { return false; };
                    return this.OutputDriver.PortOpen;
                }
                // Reporting true for types without port handling keeps callers from trying to open
                // a port those types do not expose.
                return true;
            }
            set
            {
                // The setter also does nothing while no driver exists.
                if (!IsFunctionAllow(Operation.PortOpen))
                {
                    return;
                }
                if (this.OutputDriver == null)
                {
                    return;
                }
                if (this.OutputDriver.PortOpen.Equals(null))
                {
                    return;
                }
                this.OutputDriver.PortOpen = value;
            }
        }

        /// <summary>
        /// Číslo posledného dokladu.
        /// </summary>
        /// <returns></returns>
        public int GetLastBillNo(bool testDevice)
        {
            // Returns 0 when the capability is refused and -1 when the optional readiness test
            // fails; otherwise the driver's number. Exceptions are not caught here, and the
            // finally block still closes the port.
            int retVal = -1;
            try
            {
                if (!IsFunctionAllow(Operation.ReadLastBillNo))
                {
                    return 0;
                }
                if (testDevice)
                {
                    if (!TestDeviceReady(false, false))
                    {
                        return retVal;
                    }
                }
                if (!this.PortOpen)
                {
                    this.PortOpen = true;
                }
                retVal = OutputDriver.GetLastBillNo();
            }
            finally
            {
                this.PortOpen = false;
            }
            return retVal;
        }

        /// <summary>
        /// Zistí či je zásuvka otvorená.
        /// </summary>
        /// <returns></returns>
        public bool IsDrawerOpened(bool testDevice)
        {
            // Returns false for a refused capability and for a failed readiness test as well as
            // for a closed drawer. Exceptions reach the caller, and the port is closed in the
            // finally block.
            bool retVal = false;
            try
            {
                if (!IsFunctionAllow(Operation.IsDrawerOpened))
                {
                    return false;
                }
                if (testDevice)
                {
                    if (!TestDeviceReady(false, false))
                    {
                        return retVal;
                    }
                }
                if (!this.PortOpen)
                {
                    this.PortOpen = true;
                }
                retVal = OutputDriver.IsDrawerOpened();
            }
            finally
            {
                this.PortOpen = false;
            }
            return retVal;
        }

        /// <summary>
        /// Vymaže zobrazovač.
        /// </summary>
        /// <returns></returns>
        public odpoved DisplayClear()
        {
            try
            {
                // A refused display capability returns an Information answer with an empty
                // message. The display methods run no readiness test before the call; it runs only
                // after a failure.
                if (!IsFunctionAllow(Operation.DisplayClear))
                {
                    return new odpoved(Command.DisplayClear, "", TraceEventType.Information);
                }
                if (OutputDriver == null) CreateDevice();
                OutputDriver.DisplayClear();
                return new odpoved("", Command.DisplayClear);
            }
            catch (Exception exInner)
            {
                try
                {
                    if (!TestDeviceReady(false, false))
                    {
                        return new odpoved(Command.DisplayClear, DeviceState.EventText);
                    }
                    this.HandleException(exInner, false);
                    return new odpoved(Command.DisplayClear, exInner.Message);
                }
                catch (Exception ex)
                {
                    this.HandleException(ex, false);
                    return new odpoved(Command.DisplayClear, ex.Message);
                }
            }
        }

        /// <summary>
        /// Zobrazí text na pokladničnom displeji.
        /// </summary>
        /// <param name="position">Pozícia na displeji.</param>
        /// <param name="text">Text na zobrazenie.</param>
        /// <returns></returns>
        public odpoved DisplayShowText(int position, string text)
        {
            try
            {
                // When the text has a euro sign and a double space, the first double space is
                // removed and every euro sign becomes "EUR". With one euro sign the length stays
                // the same: "A  1€" (5 characters) becomes "A1EUR" (5 characters).
                if (text.IndexOf('€') > -1 && text.IndexOf("  ") > -1)
                {
                    text = text.Remove(text.IndexOf("  "), 2);
                    text = text.Replace("€", "EUR");
                }
                if (!IsFunctionAllow(Operation.DisplayShowText))
                {
                    return new odpoved(Command.DisplayShowText, "", TraceEventType.Information);
                }
                if (OutputDriver == null) CreateDevice();
                OutputDriver.DisplayText(position, text);
                return new odpoved("", Command.DisplayShowText);
            }
            catch (Exception exInner)
            {
                try
                {
                    if (!TestDeviceReady(false, false))
                    {
                        return new odpoved(Command.DisplayShowText, DeviceState.EventText);
                    }
                    this.HandleException(exInner, false);
                    return new odpoved(Command.DisplayShowText, exInner.Message);
                }
                catch (Exception ex)
                {
                    this.HandleException(ex, false);
                    return new odpoved(Command.DisplayShowText, ex.Message);
                }
            }
        }

        /// <summary>
        /// Zobrazí data v displeji.
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public odpoved DisplayData(CommandDef cmd)
        {
            try
            {
                // DisplayTotal and DisplaySaleItem both arrive here, and the answers reuse
                // cmd.Command so each keeps its own command.
                if (!IsFunctionAllow(Operation.DisplayData))
                {
                    return new odpoved(cmd.Command, "", TraceEventType.Information);
                }

                if (GlobalGalviren.IsDebugMSS)
                {
                    GlobalGalviren.ServerManager.LogAction(string.Format("Display: {0}", cmd.DisplayData.GetText(1,30)));
                }

                if (OutputDriver == null) CreateDevice();
                OutputDriver.DisplayData(cmd.DisplayData);
                return new odpoved("", cmd.Command);
            }
            catch (Exception exInner)
            {
                try
                {
                    if (!TestDeviceReady(false, false))
                    {
                        return new odpoved(cmd.Command, DeviceState.EventText);
                    }
                    this.HandleException(exInner, false);
                    return new odpoved(cmd.Command, exInner.Message);
                }
                catch (Exception ex)
                {
                    this.HandleException(ex, false);
                    return new odpoved(cmd.Command, ex.Message);
                }
            }
        }

        /// <summary>
        /// Spustí prezentačný režim na displeji.
        /// </summary>
        /// <returns></returns>
        public odpoved DisplayRunDemo()
        {
            try
            {
                // This runs the demo directly and does not touch the ShowDemoOnDisplay flag that
                // TestDeviceReady uses.
                if (!IsFunctionAllow(Operation.DisplayRunDemo))
                {
                    return new odpoved(Command.DisplayRunDemo, "", TraceEventType.Information);
                }
                if (OutputDriver == null) CreateDevice();
                OutputDriver.DisplayRunDemo();
                return new odpoved("", Command.DisplayRunDemo);
            }
            catch (Exception exInner)
            {
                try
                {
                    if (!TestDeviceReady(false, false))
                    {
                        return new odpoved(Command.DisplayRunDemo, DeviceState.EventText);
                    }
                    this.HandleException(exInner, false);
                    return new odpoved(Command.DisplayRunDemo, exInner.Message);
                }
                catch (Exception ex)
                {
                    this.HandleException(ex, false);
                    return new odpoved(Command.DisplayRunDemo, ex.Message);
                }    
            }            
        }

        /// <summary>
        /// Applies the same euro-sign rewrite as DisplayShowText, then checks capability and
        /// readiness. The answer takes the document number and date from the driver, or 0 and the
        /// current time when the info or its fields are missing.
        /// </summary>
        public odpoved CashIn(decimal value, string text, MediumOfPayment? mop)
        {
            try
            {
                if (text.IndexOf('€') > -1 && text.IndexOf("  ") > -1)
                {
                    text = text.Remove(text.IndexOf("  "), 2);
                    text = text.Replace("€", "EUR");
                }
                if (!IsFunctionAllow(Operation.CashIn))
                {
                    // A refusal is also passed to HandleMessage at Information level, without a
                    // message box.
                    GlobalGalviren.HandleMessage(TraceEventType.Information, Resources.NotSupportedCommand, false);
                    return new odpoved(Command.CashIn, Resources.NotSupportedCommand, TraceEventType.Information);
                }
                if (!TestDeviceReady(false, false))
                {
                    return new odpoved(Command.CashIn, DeviceState.EventText);
                }
                var info = OutputDriver.CashIn(value, text, mop);
                return new odpoved("", Command.CashIn) { BillNo = info == null ? 0 : info.DocumentNo ?? 0, Time = info == null || !info.DocumentDate.HasValue ? DateTime.Now : info.DocumentDate.Value };
            }
            catch (Exception ex)
            {
                HandleException(ex, false);
                return new odpoved(Command.CashIn, ex.Message);
            }

        }

        /// <summary>
        /// Works like CashIn but calls the driver's CashOut. For TelbetecFP the capability depends
        /// on the Elfp protocol flag.
        /// </summary>
        public odpoved CashOut(decimal value, string text, MediumOfPayment? mop)
        {
            try
            {
                if (text.IndexOf('€') > -1 && text.IndexOf("  ") > -1)
                {
                    text = text.Remove(text.IndexOf("  "), 2);
                    text = text.Replace("€", "EUR");
                }

                if (!IsFunctionAllow(Operation.CashOut))
                {
                    GlobalGalviren.HandleMessage(TraceEventType.Information, Resources.NotSupportedCommand, false);
                    return new odpoved(Command.CashOut, Resources.NotSupportedCommand, TraceEventType.Information);
                }
                if (!TestDeviceReady(false, false))
                {
                    return new odpoved(Command.CashOut, DeviceState.EventText);
                }

                var info = OutputDriver.CashOut(value, text, mop);
                return new odpoved("", Command.CashOut) { BillNo = info == null ? 0 : info.DocumentNo ?? 0, Time = info == null || !info.DocumentDate.HasValue ? DateTime.Now : info.DocumentDate.Value };
            }
            catch (Exception ex)
            {
                HandleException(ex, false);
                return new odpoved(Command.CashOut, ex.Message);
            }
        }

        /// <summary>
        /// Returns false for a refused capability, for a missing driver and for any exception. No
        /// driver is built and no readiness test runs.
        /// </summary>
        public bool GetTestModeState()
        {
            try
            {
                if (!IsFunctionAllow(Operation.GetTestModeState))
                {
                    return false;
                }

                if (OutputDriver != null)
                {
                    return OutputDriver.GetTestModeState();
                }

                return false;
            }
            catch (Exception ex)
            {
                this.HandleException(ex, false);
                return false;
            }
        }

        /// <summary>
        /// The device is tested before and after the confirmation, so DeviceState shows the state
        /// after the inspection request is confirmed. The results of the tests are not checked
        /// here.
        /// </summary>
        public odpoved ConfirmInspectionRequest(bool showMsg)
        {
            try
            {
                if(!IsFunctionAllow(Operation.ConfirmInspectionRequest))
                {
                    return new odpoved(Command.ConfirmInspectionRequest, Resources.NotSupportedCommand, TraceEventType.Warning);
                }
                this.TestDeviceReady();
                this.OutputDriver.AffirmCurrentInspectionRequest();
                GlobalGalviren.HandleMessage(TraceEventType.Information, Resources.DeviceAlarmConfirmed, showMsg);
                this.TestDeviceReady();
                return new odpoved("", Command.ConfirmInspectionRequest);
            }
            catch (Exception ex)
            {
                this.HandleException(ex, showMsg);
                return new odpoved(Command.ConfirmInspectionRequest, ex.Message);
            }
            
        }

        /// <summary>
        /// This command form reports refusal and readiness failures as answers instead of the 0 and
        /// -1 codes of the public overload, and puts the number in BillNo.
        /// </summary>
        private odpoved GetLastBillNo(CommandDef cmd)
        {
            try
            {
                if (!IsFunctionAllow(Operation.ReadLastBillNo))
                {
                    return new odpoved(cmd.Command, Resources.NotSupportedCommand, TraceEventType.Warning);
                }
                if (!TestDeviceReady(false, false))
                {
                    return new odpoved(cmd.Command, DeviceState.EventText);
                }

                int result = OutputDriver.GetLastBillNo();
                return new odpoved("", cmd.Command) { BillNo = result };
            }
            catch (Exception ex)
            {
                HandleException(ex, false);
                return new odpoved(cmd.Command, ex.Message);
            }
        }

        private odpoved IsDrawerOpened(CommandDef cmd)
        {
            try
            {
                if (!IsFunctionAllow(Operation.IsDrawerOpened))
                {
                    return new odpoved(cmd.Command, Resources.NotSupportedCommand, TraceEventType.Warning);
                }
                if (!TestDeviceReady(false, false))
                {
                    return new odpoved(cmd.Command, DeviceState.EventText);
                }

                bool result = OutputDriver.IsDrawerOpened();
                // The drawer state is sent as the text from bool.ToString, "True" or "False".
                return new odpoved("", cmd.Command) { Data = result.ToString() };
            }
            catch (Exception ex)
            {
                HandleException(ex,  false);
                return new odpoved(cmd.Command, ex.Message);
            }
        }

        /// <summary>
        /// Unlike the private CopyDayReport(), this form tests readiness and returns answers
        /// instead of a bool. It does not open the port itself.
        /// </summary>
        private odpoved CopyDayReport(CommandDef cmd)
        {
            try
            {
                if (!IsFunctionAllow(Operation.CopyDayReport))
                {
                    return new odpoved(cmd.Command, Resources.NotSupportedCommand, TraceEventType.Warning);
                }
                if (!TestDeviceReady(false, false))
                {
                    return new odpoved(cmd.Command, DeviceState.EventText);
                }

                OutputDriver.CopyLastDayReport();
                return new odpoved("", cmd.Command);
            }
            catch (Exception ex)
            {
                HandleException(ex, false);
                return new odpoved(cmd.Command, ex.Message);
            }
        }

        /// <summary>
        /// This form checks capability and readiness like CopyDayReport(CommandDef), and
        /// CopyMonthReport is refused in every type table.
        /// </summary>
        private odpoved CopyMonthReport(CommandDef cmd)
        {
            try
            {
                if (!IsFunctionAllow(Operation.CopyMonthReport))
                {
                    return new odpoved(cmd.Command, Resources.NotSupportedCommand, TraceEventType.Warning);
                }
                if (!TestDeviceReady(false, false))
                {
                    return new odpoved(cmd.Command, DeviceState.EventText);
                }

                OutputDriver.CopyLastMonthReport();
                return new odpoved("", cmd.Command);
            }
            catch (Exception ex)
            {
                HandleException(ex, false);
                return new odpoved(cmd.Command, ex.Message);
            }
        }

        /// <summary>
        /// The driver's message becomes the answer text and is shown when showMsg is set, and the
        /// full journal info is attached to the answer.
        /// </summary>
        public odpoved GetJournalMemoryState(bool showMsg)
        {
            try
            {
                if (!IsFunctionAllow(Operation.GetJournalMemoryState))
                {
                    return new odpoved(Command.GetJournalMemoryState, Resources.NotSupportedCommand, TraceEventType.Warning);
                }
                if (!TestDeviceReady(false, false))
                {
                    return new odpoved(Command.GetJournalMemoryState, DeviceState.EventText);
                }

                JournalStateInfo journalStateInfo = OutputDriver.GetJournalMemoryState();
                GlobalGalviren.HandleMessage(TraceEventType.Information, journalStateInfo.Message, showMsg);
                return new odpoved(journalStateInfo.Message, Command.GetJournalMemoryState) { JournalStateInfo = journalStateInfo };
            }
            catch (Exception ex)
            {
                HandleException(ex, showMsg);
                return new odpoved(Command.GetJournalMemoryState, ex.Message);
            }
        }

        /// <summary>
        /// The optional question is asked first, outside the try block, before the capability and
        /// readiness checks.
        /// </summary>
        public odpoved ExportJournalToExternDevice(bool showMsg, bool showQuestion)
        {
            if (showQuestion && !GlobalGalviren.GalvirenMsg.ShowQuestionBox(Resources.ExportJournalToExternDeviceQuestion))
            {
                return new odpoved(Command.ExportJournalToExternDevice, Resources.ActionStoppedByUser);
            }
            try
            {
                if (!IsFunctionAllow(Operation.ExportJournalToExternDevice))
                {
                    return new odpoved(Command.ExportJournalToExternDevice, Resources.NotSupportedCommand, TraceEventType.Warning);
                }
                if (!TestDeviceReady(false, false))
                {
                    return new odpoved(Command.ExportJournalToExternDevice, DeviceState.EventText);
                }
                OutputDriver.ExportJournalToExternDevice();
                GlobalGalviren.HandleMessage(TraceEventType.Information, Resources.ExportJournalToExternDeviceStarted, showMsg);
                return new odpoved("", Command.ExportJournalToExternDevice);
            }
            catch (Exception ex)
            {
                HandleException(ex, showMsg);
                return new odpoved(Command.ExportJournalToExternDevice, ex.Message);
            }
        }

        /// <summary>
        /// Opens the interval report dialog modally for this device, and the form is disposed when
        /// the dialog closes.
        /// </summary>
        public void PrintIntervalReport()
        {
            using (var frm = new frmIntervalReport(this) { StartPosition = FormStartPosition.CenterScreen })
                frm.ShowDialog();
        }

        /// <summary>
        /// Checks capability and readiness, then prints the interval report. Success is passed to
        /// HandleMessage at Information level, with a box only when showMsg is set.
        /// </summary>
        public odpoved PrintIntervalReport(IntervalReport report, bool showMsg)
        {
            try
            {
                if (!IsFunctionAllow(Operation.PrintIntervalReport))
                {
                    return new odpoved(Command.PrintIntervalReport, Resources.NotSupportedCommand, TraceEventType.Warning);
                }
                if (!TestDeviceReady(false, false))
                {
                    return new odpoved(Command.PrintIntervalReport, DeviceState.EventText);
                }
                this.OutputDriver.PrintIntervalReport(report);
                GlobalGalviren.HandleMessage(TraceEventType.Information, Resources.CommandPrintIntervalReport, showMsg);
                return new odpoved("", Command.PrintIntervalReport);
            }
            catch (Exception ex)
            {
                HandleException(ex, showMsg);
                return new odpoved(Command.PrintIntervalReport, ex.Message);
            }
        }

        /// <summary>
        /// Zistí či zariadenie podporuje danú operáciu.
        /// </summary>
        /// <returns></returns>
        public bool IsFunctionAllow(Operation operation)
        {
            // Both the country rule and the device's capability must allow the operation, and the
            // country check runs first and short-circuits.
            return Galviren.Core.Country.AllowedOperation(operation) && this.IsPossible(operation);
        }

        /// <summary>
        /// Vráti použivané zariadenie na výstup.
        /// </summary>
        /// <returns></returns>
        public DeviceType GetUseDevice()
        {
            // Only reads the configured type; it builds and changes nothing.
            return this.ConfigDevice.DeviceType;
        }

        #endregion

        #endregion

        #region IDisposable

        /// <summary>
        /// Disposes the driver and drops it, so the next call that needs one rebuilds it. Errors
        /// during disposal are only reported, and the remaining steps still run.
        /// </summary>
        public void Dispose()
        {
            deviceCreated = false;
            try
            {
                if (this.OutputDriver != null)
                {
                    this.OutputDriver.Dispose();
                    this.OutputDriver.PortOpen = false;
                }
            }
            catch (Exception ex)
            {
                this.HandleException(ex, false);
            }

            // Setting the flag again lets the display demo run on the next successful device test.
            this.ShowDemoOnDisplay = true;
            GlobalGalviren.RefreshFunction(false);
            this.OutputDriver = null;
        }

        /// <summary>
        /// Passes this device as the source to the global handler, which also decides whether a box
        /// is shown.
        /// </summary>
        public void HandleException(Exception ex, bool showMsg)
        {
            GlobalGalviren.HandleException(this, ex, showMsg);
        }

        /// <summary>
        /// This overload adds a user message for the global handler to show together with the
        /// exception.
        /// </summary>
        public void HandleException(Exception ex, bool showMsg, string userMessage)
        {
            GlobalGalviren.HandleException(this, ex, showMsg, userMessage);
        }

        #endregion  

    }
}
