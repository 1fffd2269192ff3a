/*
 * Carries POS requests between the application and a POS server and turns the results into
 * messages and device states. On the client side, POSClient wraps an IPOSClientCommunicator that
 * GetNewClient picks from the configured client type. Before the first request, POSClient tests
 * the server and its devices. It then sends the XmlTask and reports each returned answer through
 * OutputDevice and GlobalGalviren. On the server side, POSServerBase runs requests and device
 * tests under a shared lock and converts the results into POSServerAnswer arrays and ServerState
 * objects, which carry device states both as a legacy DeviceState and as DeviceState4 XML text.
 * Server-side exceptions are wrapped between two MesssageTag markers, and the client-side catch
 * blocks cut out the text between such markers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Microsoft.AspNet.SignalR.Client;
using Tools.ConvertObjects;
using Tools.ConvertObjects.Binding;
using Tools.ComponentModel.Design;
using Galviren.Core;
using Galviren.Classes.ProcessingData;
using System.Runtime.Serialization;


namespace Galviren.Classes.Device.ServerService
{
    #region POSClient

    /// <summary>
    /// udržuje spojení s POS serverem.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class POSClient
    {
        /// <summary>
        /// Zámek pro test spojení s POS serverem, aby se nezkoušelo najednou vícekrát zároveň.
        /// </summary>
        private object firstTestLock = new object();

        /// <summary>
        /// minimální verze serveru s kterou je kompatibilní tato aplikace
        /// </summary>
        public Version RequiredServerVersion = new Version(1, 6, 110, 0);
        /// <summary>
        /// Static, so the old-server warning in TestDevice is logged at most once for all POSClient
        /// instances together, not once per client.
        /// </summary>
        private static bool RequiredServerVersionWarningLogged { get; set; }



        /// <summary>
        /// Private, so instances come only from GetNewClient, which also assigns Communicator;
        /// every member that forwards to Communicator fails while it is null.
        /// </summary>
        private POSClient()
        {
        }


        /// <summary>
        /// Forwards to the communicator, so reading or setting it before Communicator is assigned
        /// throws.
        /// </summary>
        public OutputDevice OutputDevice
        {
            get { return Communicator.OutputDevice; }
            set { Communicator.OutputDevice = value; }
        }
        /// <summary>
        /// Forwards to the communicator; its ServerDevicesStates list decides WasFirstRequest and
        /// is filled by SetDevicesSates.
        /// </summary>
        public POSServerDevice Driver
        {
            get { return Communicator.Driver; }
            set { Communicator.Driver = value; }
        }

        /// <summary>
        /// Assigned in GetNewClient according to config.ClientType; sending, testing, closing and
        /// the OutputDevice and Driver properties all go through it.
        /// </summary>
        public IPOSClientCommunicator Communicator { get; set; }

        /// <summary>
        /// Zda se provedl úspěšný první požadavek na tento POS Server. Předtím je prý dobré testnout spojení s jeho zařízeními a všechny se pokusit nastavit ready state.
        /// </summary>
        public bool WasFirstRequest
        {
            // Becomes true once SetDevicesSates has stored at least one device state in Driver;
            // while Driver is null it stays false, so every SendXml runs the device test first.
            get { return Driver != null && Driver.ServerDevicesStates != null && Driver.ServerDevicesStates.Count >= 1; }
        }

        /// <summary>
        /// Zda je klient připojen a komunikuje s POS serverem.
        /// </summary>
        public bool IsOpen
        {
            get { return Communicator.IsOpen; }
        }


        public void Dispose()
        {
            Communicator.Dispose();
        }

        public void Close()
        {
            Communicator.Close();
        }

        /// <summary>
        /// Default overload: an error answer from the server is thrown to the caller.
        /// </summary>
        public POSServerAnswer[] SendXml(XmlTask xmlTask)
        {
            return SendXml(xmlTask, false, true);
        }
        /// <summary>
        /// Runs the first-request device test if needed, sends the task, then walks the answers:
        /// error answers are reported and remembered, warnings are shown as message and balloon,
        /// and other answers are shown when they carry text.
        /// </summary>
        public POSServerAnswer[] SendXml(XmlTask xmlTask, bool showMessage, bool throwEx)
        {
            // pokud zatím neběží test tohoto POS serveru (test jeho připojení a stavu zařízení), tak to udělat je to naší první komunikace (a mohla by se ubírat chybami)
            if (!WasFirstRequest)
            {
                // Double-checked: the outer test skips the lock once states exist, and the inner
                // test stops a thread that waited on the lock from testing again after another
                // thread filled Driver's states.
                lock (firstTestLock)
                {
                    if (!WasFirstRequest)
                    {
                        // No device code is passed, so TestDevice judges the server's main device
                        // state; if the test throws, SendXml leaves before anything is sent.
                        TestDevice(xmlTask, null);
                    }
                }
            }



            POSServerAnswer[] ret = null;

            Exception ex;

            try
            {
                ret = Communicator.SendXml(xmlTask);
            }
            catch (Exception e)
            {
                GlobalGalviren.RefreshFunction(false);


                // Server errors arrive as tag + text + tag; this cuts out the text between the
                // first tag and the next one. Example with the 5-character tag: '|**| Paper
                // out|**| ' gives start 0+5=5, second tag at 14, length 14-0-5=9, so 'Paper out'.
                if (e != null && e.Message.IndexOf(POSServerBase.MesssageTag) >= 0)
                {
                    e = new Exception(e.Message.Substring(e.Message.IndexOf("" + POSServerBase.MesssageTag) + POSServerBase.MesssageTag.Length, e.Message.IndexOf("" + POSServerBase.MesssageTag, e.Message.IndexOf("" + POSServerBase.MesssageTag) + POSServerBase.MesssageTag.Length) - e.Message.IndexOf("" + POSServerBase.MesssageTag) - POSServerBase.MesssageTag.Length), e);
                }

                try
                {
                    // The cleaned exception only feeds HandleException; a failure while handling
                    // is swallowed so it cannot replace the exception being rethrown.
                    OutputDevice.HandleException(e, false);
                }
                catch { }
                // A bare throw rethrows the original exception from the communicator with its
                // stack, not the cleaned copy.
                throw;
            }


            ex = null;
            // Every answer is processed; when several are errors, each is reported, and ex ends up
            // holding the last one's message.
            foreach (POSServerAnswer a in ret)
            {
                if (a.EventType == System.Diagnostics.TraceEventType.Error)
                {
                    ex = new Exception(a.Message);
                    OutputDevice.HandleException(new MessageException(a.Message, System.Diagnostics.TraceEventType.Error), false);

                    // For async tasks the error is also shown as a notify-icon balloon;
                    // synchronous ones only go through HandleException.
                    if (xmlTask.IsAsync)
                    {
                        GlobalGalviren.GalvirenNotifyIcon.ShowBalloonTip(a.Message, System.Windows.Forms.ToolTipIcon.Error);
                    }
                }
                else if (a.EventType == System.Diagnostics.TraceEventType.Warning)
                {
                    GlobalGalviren.HandleMessage(System.Diagnostics.TraceEventType.Warning, a.Message, false);
                    GlobalGalviren.GalvirenNotifyIcon.ShowBalloonTip(a.Message, System.Windows.Forms.ToolTipIcon.Warning);

                    new MessageException(a.Message, System.Diagnostics.TraceEventType.Warning);
                }
                else
                {
                    // Answers with no text fall back to the Title of the CommandAttribute on their
                    // Command, written back into the answer so the caller sees it too;
                    // Command.None gets no fallback.
                    if (string.IsNullOrEmpty(a.Message) && a.Command != Command.None)
                    {
                        CommandAttribute att = GlobalGalviren.GetAtt<CommandAttribute>(a.Command);
                        if (att != null)
                        {
                            a.Message = att.Title;
                        }
                    }
                    // Answers that still have no text after the fallback are not shown.
                    if (!string.IsNullOrEmpty(a.Message))
                    {
                        GlobalGalviren.HandleMessage(a.EventType, a.Message, false);
                    }
                }
            }



            // The refresh state reflects whether any error answer came back, whatever throwEx
            // says.
            GlobalGalviren.RefreshFunction(ex == null);
            // With throwEx false, the caller gets all answers, error ones included, and has to
            // check EventType itself.
            if (throwEx && ex != null)
            {
                throw ex;
            }
            return ret;
        }



        /// <summary>
        /// Asks the communicator for a ServerState. A non-null state is applied to Driver and
        /// OutputDevice through SetDevicesSates, which also rewrites old-format states into the
        /// DeviceState4 fields. A null state marks the output device with a connection-failed error
        /// and is returned as null.
        /// </summary>
        public ServerState TestServer(XmlTask xmlTask)
        {
            try
            {
                ServerState ret = Communicator.TestServer(xmlTask);
                if (ret != null)
                {
                    SetDevicesSates(ret);
                }
                else
                {
                    OutputDevice.DeviceState.SetState(global::Galviren.Properties.Resources.MSS_ConnectionFailed4, System.Diagnostics.TraceEventType.Error, false);
                }
                return ret;
            }
            catch (TimeoutException toEx)
            {
                // Timeouts become a MessageException with the timeout text; ThrowEx reports and
                // throws it, so the return below is never reached.
                MessageException mEx = new MessageException(global::Galviren.Properties.Resources.MSS_TaskTimeoutException, toEx);
                GlobalGalviren.RefreshFunction(false);
                ThrowEx(mEx);
                return null;
            }
            catch (Exception e)
            {
                // Same tag extraction as in SendXml; here too the caller gets the original
                // exception through the bare throw.
                if (e != null && e.Message.IndexOf(POSServerBase.MesssageTag) >= 0)
                {
                    e = new Exception(e.Message.Substring(e.Message.IndexOf("" + POSServerBase.MesssageTag) + POSServerBase.MesssageTag.Length, e.Message.IndexOf("" + POSServerBase.MesssageTag, e.Message.IndexOf("" + POSServerBase.MesssageTag) + POSServerBase.MesssageTag.Length) - e.Message.IndexOf("" + POSServerBase.MesssageTag) - POSServerBase.MesssageTag.Length), e);
                }
                try
                {
                    OutputDevice.HandleException(e, false);
                }
                catch
                { }
                throw;
            }
        }



        /// <summary>
        /// Copies a server's state report into Driver and OutputDevice.DeviceState. A ServerVersion
        /// string that new Version cannot parse throws here and reaches TestServer's general catch.
        /// </summary>
        public void SetDevicesSates(ServerState ret)
        {
            DeviceState4 deviceState = ret.GetDeviceState4();
            if (deviceState == null)
            {
                // Placeholder error state with the connection-failed text; it matters only on the
                // 1.4+ path when the server sent no main DeviceState4, because the old-server
                // branch replaces it.
                deviceState = new DeviceState4(DeviceType.None, null, false, false, global::Galviren.Properties.Resources.MSS_ConnectionFailed3, System.Diagnostics.TraceEventType.Error);
            }
            List<DeviceState4> devicesStates = ret.GetDevicesStates4();



            Version serverVersion = new Version(ret.ServerVersion);
            if (Driver != null)
            {
                Driver.ServerVersion = serverVersion;
            }



            if (serverVersion >= new Version(1, 4, 0, 0))
            {
                if (Driver != null)
                {
                    Driver.ServerDevicesStates = devicesStates;
                }
            }
            else
            {
                DeviceState4 ds = new DeviceState4()
                {
                    DeviceConnected = ret.DeviceState.DeviceConnected,
                    DeviceReadyToSale = ret.DeviceState.DeviceReadyToSale,
                    EventText = ret.DeviceState.EventText,
                    EventType = ret.DeviceState.EventType,
                    DeviceType = ret.DeviceType
                };

                // Written back into ret because the XML strings are its only storage of
                // DeviceState4: TestDevice calls GetDeviceState4 and GetDevicesStates4 on this
                // same object after TestServer and must find the converted state.
                ret.SetDeviceState4Xml(ds);
                ret.SetDevicesStates4Xml(new List<DeviceState4>() { ds });

                deviceState = ds;

                if (Driver != null)
                {
                    // For old servers, Driver ends up with exactly one state, which is enough to
                    // make WasFirstRequest true.
                    Driver.ServerDevicesStates = new List<DeviceState4>();
                    Driver.ServerDevicesStates.Add(deviceState);
                }
            }


            // OutputDevice gets the main state even when Driver is null.
            OutputDevice.DeviceState.SetState(deviceState.EventText, deviceState.EventType, deviceState.DeviceConnected, deviceState.DeviceReadyToSale);
        }

        /// <summary>
        /// Tests the server and picks the device matching deviceCode, or else the server's main
        /// device state. It returns true only when the chosen device is connected. A disconnected
        /// device, a missing state or any other failure is reported, marks functions as failed and
        /// is rethrown, so it never returns false.
        /// </summary>
        internal bool TestDevice(XmlTask xmlTask, string deviceCode)
        {
            try
            {
                ServerState ret = TestServer(xmlTask);
                if (ret == null)
                {
                    // TestServer returns null when the communicator gave no state; that case
                    // becomes a connection-failed MessageException.
                    throw new MessageException(global::Galviren.Properties.Resources.MSS_ConnectionFailed3);
                }
                DeviceState4 ds = ret.GetDeviceState4();
                if (ds == null)
                {
                    throw new MessageException(global::Galviren.Properties.Resources.MSS_ConnectionFailed3);
                }

                List<DeviceState4> devices = ret.GetDevicesStates4();



                // Codes are compared after both sides pass through ToLowerOrDefault, and the first
                // device whose DeviceCodes contain the code wins; with an empty code, no device
                // list or no match, the main state ds is kept.
                deviceCode = GlobalGalviren.ToLowerOrDefault(deviceCode);
                DeviceState4 ds2 = ds;
                if (!string.IsNullOrEmpty(deviceCode) && devices != null)
                {
                    DeviceState4 ds3 = devices.Where(x => x.DeviceCodes != null && x.DeviceCodes.Select(c => GlobalGalviren.ToLowerOrDefault(c)).Contains(deviceCode)).FirstOrDefault();
                    if (ds3 != null)
                    {
                        ds2 = ds3;
                    }
                }


                // Shows the OK text when the device is ready to sale, otherwise its EventText; the
                // result goes only into the logged infoMsg.
                string stateStr = string.Format(global::Galviren.Properties.Resources.MSS_DeviceState, ((ds2.DeviceReadyToSale) ? global::Galviren.Properties.Resources.MSS_DeviceStateOk : ds2.EventText));
                string deviceNAme = EnumTypeConverter.GetDescription(ds2.DeviceType);



                string infoMsg = string.Format(global::Galviren.Properties.Resources.MSS_DeviceStateDesc, ret.ServerVersion, deviceNAme, stateStr);
                // The version check has its own try, so an unparsable ServerVersion is only
                // reported and does not stop the test.
                try
                {
                    Version v = new Version(ret.ServerVersion);
                    if (v < RequiredServerVersion && !RequiredServerVersionWarningLogged)
                    {
                        GlobalGalviren.HandleMessage(System.Diagnostics.TraceEventType.Warning, string.Format(global::Galviren.Properties.Resources.MSS_OldClientVersion, GlobalGalviren.GalvirenVersionObj.ToString(3), RequiredServerVersion.ToString(3), v.ToString(3)), false);

                        RequiredServerVersionWarningLogged = true;
                    }
                }
                catch (Exception exVer)
                {
                    OutputDevice.HandleException(exVer, false);
                }

                GlobalGalviren.ServerManager.LogAction(infoMsg);


                // Only DeviceConnected decides success, so a connected device that is not ready to
                // sale still returns true.
                if (ds2.DeviceConnected)
                {
                    GlobalGalviren.RefreshFunction(true);
                    return true;
                }
                else
                {
                    GlobalGalviren.RefreshFunction(false);
                    // This MessageException is caught by the catch below, reported through
                    // HandleException and rethrown.
                    throw new MessageException(ds2.EventText, ds2.EventType);
                }

            }
            catch (Exception e)
            {
                GlobalGalviren.RefreshFunction(false);
                OutputDevice.HandleException(e, false);
                throw;
            }
        }




        /// <summary>
        /// Factory: rejects a missing config or ClientType.None, then picks the communicator for
        /// WCFServer, MirovikServer or PomServer; any other ClientType yields a client whose
        /// Communicator is still null.
        /// </summary>
        public static POSClient GetNewClient(bool openImmediate, POSClientConfig config, OutputDevice outputDevice, POSServerDevice driver)
        {
            if (config == null || config.ClientType == POSClientType.None)
            {
                throw new MessageException(global::Galviren.Properties.Resources.MSS_ConnectionSetupIssue);
            }

            POSClient ret = new POSClient();

            if (config.ClientType == POSClientType.WCFServer)
            {
                ret.Communicator = WCFClient.GetNewClient(openImmediate, config, outputDevice, driver);
            }
            else if (config.ClientType == POSClientType.MirovikServer)
            {
                ret.Communicator = MessagingClient.GetNewClient(openImmediate, config, outputDevice, driver);
            }
            else if (config.ClientType == POSClientType.PomServer)
            {
                ret.Communicator = PomClient.GetNewClient(openImmediate, config, outputDevice, driver);
            }


            return ret;
        }
        /// <summary>
        /// Unlike the catch blocks above, this throws the cleaned exception itself, with the
        /// original as InnerException, after reporting it, and it throws on every path.
        /// </summary>
        internal void ThrowEx(Exception ex)
        {
            if (ex != null && ex.Message.IndexOf(POSServerBase.MesssageTag) >= 0)
            {
                ex = new Exception(ex.Message.Substring(ex.Message.IndexOf("" + POSServerBase.MesssageTag) + POSServerBase.MesssageTag.Length, ex.Message.IndexOf("" + POSServerBase.MesssageTag, ex.Message.IndexOf("" + POSServerBase.MesssageTag) + POSServerBase.MesssageTag.Length) - ex.Message.IndexOf("" + POSServerBase.MesssageTag) - POSServerBase.MesssageTag.Length), ex);
            }



            try
            {
                OutputDevice.HandleException(ex, false);
            }
            catch { }
            throw ex;
        }

    }

    #endregion

    #region POSServerBase

    /// <summary>
    /// Zpracovává požadavky na POS server a test jeho zařízení.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class POSServerBase
    {
        /// <summary>
        /// Each read asks ClientStorage for the object under this key, creating it with the factory
        /// when absent; SendXml and TestServerDevice both lock what it returns, so work sharing
        /// that object runs one call at a time.
        /// </summary>
        static object lockComm { get { return ClientStorage.GetItem("POSServerBase.lockComm", () => new object()); } }
        /// <summary>
        /// Delimits an error text inside an exception message: the static ThrowEx below puts it on
        /// both sides, and POSClient cuts out what lies between the first two occurrences. It is
        /// five characters, trailing space included.
        /// </summary>
        public const string MesssageTag = "|**| ";

        /// <summary>
        /// Server-side handling of one request. The task is put in the job queue with jobStatus
        /// before waiting for the lock. The ServerManager then processes it, and the Bill's answer
        /// collection is converted into POSServerAnswer items.
        /// </summary>
        public static POSServerAnswer[] SendXml(XmlTask xmlTask, Action<XmlTask, bool> jobStatus = null)
        {
            // When ServerManager returns no Bill, the job is left in the queue and null is
            // returned; every other exit, exceptions included, dequeues it in finally.
            bool canDequeue = true;

            try
            {
                GlobalGalviren.ServerManager.JobQueue.Enqueue(xmlTask, xmlTask.Guid, jobStatus);

                lock (lockComm)
                {
                    try
                    {
                        AnswerCollection ansCol = new AnswerCollection();


                        Bill ret = GlobalGalviren.ServerManager.SendXml(xmlTask);
                        if (ret == null)
                        {
                            canDequeue = false;
                            return null;
                        }
                        ansCol = ret.ReturnedAnswerCollection;


                        List<POSServerAnswer> ret2 = new List<POSServerAnswer>();
                        if (ansCol != null)
                        {
                            foreach (odpoved o in ansCol)
                            {
                                ret2.Add(POSServerAnswer.FromOdpoved(o, ret));
                            }
                        }



                        // A new bill number is appended as an extra GetLastBillNo answer after the
                        // converted ones; zero or less adds nothing.
                        if (ret.NewBillNo > 0)
                        {
                            ret2.Add(new POSServerAnswer()
                            {
                                Command = Command.GetLastBillNo,
                                BillNoStr = ret.NewBillNo.ToString()
                            });
                        }

                        return ret2.ToArray();
                    }
                    catch (MessageException m)
                    {
                        // A MessageException is not thrown on but returned as a single answer with
                        // its event types and text, which POSClient.SendXml then reports by
                        // EventType.
                        return new List<POSServerAnswer>() { new POSServerAnswer() { EventType = m.EventType, EventTypeApp = m.EventTypeApp, Message = m.Message } }.ToArray();
                    }
                    catch (Exception e)
                    {
                        // Other exceptions are thrown as a tag-wrapped MessageException; thrown
                        // inside a catch, it is not caught by the MessageException clause above
                        // and leaves the method.
                        ThrowEx(e);
                        return null;
                    }
                }
            }
            finally
            {
                if (canDequeue)
                {
                    GlobalGalviren.ServerManager.JobQueue.Dequeue(xmlTask.Guid);
                }

                // Progress is reset after each request, whether it succeeded, returned null or
                // threw.
                GlobalGalviren.ShowProgress(0);
            }
        }


        /// <summary>
        /// Builds the ServerState that a client receives from TestServer: the main state of the
        /// device named by the task's bill, plus copies of every output device's state.
        /// </summary>
        public static ServerState TestServerDevice(XmlTask xmlTask)
        {
            try
            {
                lock (lockComm)
                {
                    // Stays null when there is no task or the bill carries no DeviceInfo, and
                    // GetOutputDeviceByCode is then called with null.
                    string deviceCode = null;
                    Bill bill = null;
                    if (xmlTask != null)
                    {
                        bill = Bill.BillFromXml(xmlTask.Xml);
                        if (bill != null && bill.DeviceInfo != null)
                        {
                            deviceCode = bill.DeviceInfo.Code;
                        }
                    }




                    OutputDevice device = null;
                    // ServerVersion starts as this process's GalvirenVersion, so the client reads
                    // the version of the application answering the test.
                    ServerState serverEs = new ServerState();
                    try
                    {
                        device = GlobalGalviren.GetOutputDeviceByCode(deviceCode, true, bill);
                        serverEs.DeviceType = device.ConfigDevice.DeviceType;
                        device.TestDeviceReady();

                        // The state is copied after TestDeviceReady, so it carries the result of
                        // this test.
                        serverEs.SetDeviceState4Xml(device.DeviceState.Copy());
                    }
                    catch (Exception e)
                    {
                        // If the device was found but testing failed, its own state is sent; if
                        // the lookup itself failed, a state carrying the exception text as an
                        // Error is built instead.
                        if (device != null)
                        {
                            serverEs.SetDeviceState4Xml(device.DeviceState.Copy());
                        }
                        else
                        {
                            DeviceState4 uds = serverEs.GetDeviceState4();
                            if (uds == null)
                            {
                                uds = new DeviceState4();
                            }
                            uds.SetState(e.Message, System.Diagnostics.TraceEventType.Error);
                            serverEs.SetDeviceState4Xml(uds);
                        }
                    }



                    try
                    {
                        // A failure while listing all devices is only reported; the main state
                        // already set is still returned.
                        serverEs.SetDevicesStates4Xml(GlobalGalviren.OutputDevices.Select(x => x.DeviceState.Copy()).ToList());
                    }
                    catch (Exception e)
                    {
                        GlobalGalviren.HandleException(e, false);
                    }

                    return serverEs;
                }
            }
            finally
            {
                GlobalGalviren.ShowProgress(0);
            }
        }


        /// <summary>
        /// Wraps the text as tag + message + tag in a MessageException that keeps the original as
        /// inner; with null it returns without throwing, which is why callers follow it with a
        /// return.
        /// </summary>
        static void ThrowEx(Exception ex)
        {
            if (ex != null)
            {
                throw new MessageException("" + MesssageTag + ex.Message + "" + MesssageTag, ex);
            }
        }
    }

    #endregion



    #region Jednotlivé Třídy


    /// <summary>
    /// Odpověď stavu station serveru (online, offline).
    /// </summary>
    [DataContract, Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class POSServerAnswer
    {
        /// <summary>
        /// chyba, info zpráva (žádná nebo informační, chybová atd)
        /// </summary>
        [DataMember]
        public TraceEventType EventType { get; set; } = TraceEventType.Information;

        /// <summary>
        /// textová odpověď serveru nebo chybová (poté EventType = 2)
        /// </summary>
        [DataMember]
        public string Message { get; set; }

        /// <summary>
        /// čas kdy odpověď přišla
        /// </summary>
        [DataMember]
        public DateTime? Time { get; set; }

        /// <summary>
        /// číslo vrácené akcí na straně serveru
        /// </summary>
        [DataMember(Name = "BillNo")]
        [XmlElement(ElementName = "BillNo")]
        public string BillNoStr
        {
            // Reads fall back to BillNoStr2, so a number sent under either element name, BillNo or
            // BillNoStr, shows up here; setting this does not touch BillNoStr2.
            get { return billNoStr ?? BillNoStr2; }
            set { billNoStr = value; }
        }
        string billNoStr;
        /// <summary>
        /// XmlSerializer calls ShouldSerialize plus the property name, so the BillNoStr element is
        /// written only when BillNoStr2 is set.
        /// </summary>
        public bool ShouldSerializeBillNoStr2()
        {
            return BillNoStr2 != null;
        }
        /// <summary>
        /// číslo vrácené akcí na straně serveru
        /// </summary>
        [DataMember(Name = "BillNoStr", IsRequired = false)]
        [XmlElement(ElementName = "BillNoStr", IsNullable = true)]
        public string BillNoStr2
        {
            get { return billNoStr2; }
            set { billNoStr2 = value; }
        }
        string billNoStr2;
        [XmlIgnore]
        public int BillNo
        {
            get
            {
                // Derived on each read from BillNoStr through ToInt(0); XmlIgnore keeps it out of
                // XML output.
                return BillNoStr.ToInt(0).Value;
            }
        }
        /// <summary>
        /// toto je plné vyplnění z odpov kvůli serializaci jenom tohoto objektu, aby obsahoval všechna fakta, která jsou k dispozici na straně serveru
        /// </summary>
        [DataMember]
        public string Data { get; set; }

        /// <summary>
        /// toto je plné vyplnění z odpov kvůli serializaci jenom tohoto objektu, aby obsahoval všechna fakta, která jsou k dispozici na straně serveru
        /// </summary>
        [DataMember]
        public string FullCommandText
        {
            get
            {
                // A null or empty stored text falls back to the text ServerManager.GetCmdTextS
                // gives for Command, so serialization writes that instead of nothing.
                if (!string.IsNullOrEmpty(fullCommandText))
                {
                    return fullCommandText;
                }
                else
                {
                    return ServerManager.GetCmdTextS(Command);
                }
            }
            set { fullCommandText = value; }
        }
        string fullCommandText;

        /// <summary>
        /// Stavový příkaz. U každé odpovědi (položka v AnswerCollection) je nastaven ten operativní příkaz, ke které se vracejí data. 
        /// Jestliže je nula, tak není nastavený, není stavový, ale pouze obsahuje data nebo zprávu v element Data.
        /// </summary>
        [DataMember]
        public Command Command
        {
            get { return command; }
            set { command = value; }
        }
        Command command;

        /// <summary>
        /// Verze posího serveru. V případě, že je tento server na vyšší verzi než aplikace, která se na něj připojuje, tak podle této hodnoty aplicace určí, které funkce jsou dostupné (např. výplata by mohla hodit chybu, že není v aplikaci.
        /// </summary>
        [DataMember]
        public string Version { get { return version; } set { version = value; } }


        /// <summary>
        /// Defaults to the running application's GalvirenVersion when the object is built with new;
        /// DataContractSerializer does not run field initializers, so deserialized answers hold
        /// only the transmitted value.
        /// </summary>
        string version = GlobalGalviren.GalvirenVersion;
        [DataMember]
        public bool? DeviceIsReady
        {
            get { return deviceIsReady; }
            set { deviceIsReady = value; }
        }
        bool? deviceIsReady;
        [DataMember]
        public bool? ServerIsOn
        {
            get { return serverIsOn; }
            set { serverIsOn = value; }
        }
        bool? serverIsOn;
        [DataMember]
        public JournalStateInfo JournalStateInfo
        {
            // Without an explicit value, falls back to the journal info inside DayReportInfo, and
            // is null when neither exists.
            get { return journalStateInfo ?? (DayReportInfo != null ? DayReportInfo.JournalStateInfo : null); }
            set { journalStateInfo = value; }
        }
        JournalStateInfo journalStateInfo;
        /// <summary>
        /// přenos informací z uzávěrky, pokud je v odpovědi položka DayReport
        /// </summary>
        [DataMember]
        public DayReportInfo DayReportInfo { get; set; }
        /// <summary>
        /// Obsluhuje typ chyby v rozšířené verzi aplikace.
        /// </summary>
        [DataMember]
        public TraceEventType? EventTypeApp { get; set; }

        /// <summary>
        /// přenos informací z uzávěrky (měsíční), pokud je v odpovědi položka MonthReport
        /// </summary>
        [DataMember]
        public MonthReportInfo MonthReportInfo { get; set; }
        [DataMember]
        public string EETDataXml { get; set; }
        [DataMember]
        public string PayDataXml { get; set; }

        /// <summary>
        /// Converts an answer element for transmission, and a null element becomes an error answer
        /// with the null-action text. bill must be non-null, since its EET and pay data take
        /// precedence over the answer's own. Both are stored as unformatted XML, or an empty string
        /// when absent.
        /// </summary>
        public static POSServerAnswer FromOdpoved(odpoved o, Bill bill)
        {
            if (o == null)
            {
                return new POSServerAnswer() { Message = global::Galviren.Properties.Resources.MSS_NullableAction, EventType = TraceEventType.Error };
            }

            EETData eetData = (bill.EETData ?? o.EETData);
            PayData payData = (bill.PayData ?? o.PayData);

            return new POSServerAnswer()
            {
                BillNoStr = o.BillNoStr,
                Command = o.Command,
                FullCommandText = o.FullCommandText,
                Data = o.Data,
                Message = o.Message,
                EventType = o.EventType,
                EventTypeApp = o.EventType,
                Time = o.Time,
                Version = o.Version,
                DeviceIsReady = o.DeviceIsReady,
                ServerIsOn = o.ServerIsOn,
                JournalStateInfo = o.JournalStateInfo, //lze to zjistit už z DayReportInfo
                DayReportInfo = o.DayReportInfo,
                MonthReportInfo = o.MonthReportInfo,
                EETDataXml = eetData == null ? "" : EETData.Get(eetData).ToString(System.Xml.Linq.SaveOptions.DisableFormatting),
                PayDataXml = payData == null ? "" : PayData.Get(payData).ToString(System.Xml.Linq.SaveOptions.DisableFormatting)

            };
        }
        /// <summary>
        /// Reverse of FromOdpoved: empty XML strings become null data, non-empty ones go through
        /// XElement.Parse, which throws on malformed text, and a missing Time becomes the current
        /// time.
        /// </summary>
        public odpoved ToOdpoved()
        {
            odpoved ret = new odpoved()
            {
                BillNoStr = BillNoStr,
                Command = Command,
                FullCommandText = FullCommandText,
                Data = Data,
                Message = Message,
                EventType = EventType,
                EventTypeApp = EventTypeApp,
                Time = Time ?? DateTime.Now,
                Version = Version,
                DeviceIsReady = DeviceIsReady,
                ServerIsOn = ServerIsOn,
                JournalStateInfo = JournalStateInfo,
                DayReportInfo = DayReportInfo,
                MonthReportInfo = MonthReportInfo,
                EETData = string.IsNullOrEmpty(EETDataXml) ? null : EETData.Get(XElement.Parse(EETDataXml)),
                PayData = string.IsNullOrEmpty(PayDataXml) ? null : PayData.GetOdpoved(XElement.Parse(PayDataXml))
            };

            return ret;
        }
    }
    /// <summary>
    /// Odpověď stavu station serveru (online, offline).
    /// </summary>
    [DataContract]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ServerState
    {
        /// <summary>
        /// Typ zařízení
        /// </summary>
        [DataMember]
        public DeviceType DeviceType { get; set; }

        /// <summary>
        /// Verze serveru
        /// </summary>
        [DataMember]
        public string ServerVersion { get { return serverVersion; } set { serverVersion = value; } }
        /// <summary>
        /// Defaults to the running application's version, which TestServerDevice relies on when it
        /// creates the state on the server side.
        /// </summary>
        string serverVersion = GlobalGalviren.GalvirenVersion;

        /// <summary>
        /// Stav zařízení komunikujícího s POS serverem (online/offline, pracuje, nepracuje..)
        /// </summary>
        [DataMember]
        public DeviceState DeviceState { get { return deviceState; } set { deviceState = value; } }
        /// <summary>
        /// Legacy state object that SetDevicesSates reads for servers older than 1.4;
        /// SetDeviceState4Xml keeps it in step with DeviceState4Xml.
        /// </summary>
        DeviceState deviceState = new DeviceState();

        /// <summary>
        /// DeviceState4 data is held only as XML text, here and in DevicesStates4Xml. Objects
        /// returned by the Get methods cannot change that text, so edits must be written back with
        /// the Set methods.
        /// </summary>
        [DataMember]
        public string DeviceState4Xml
        {
            get { return deviceState4Xml; }
            set { deviceState4Xml = value; }
        }
        string deviceState4Xml;

        [DataMember]
        public string DevicesStates4Xml
        {
            get { return devicesStates4Xml; }
            set { devicesStates4Xml = value; }
        }
        string devicesStates4Xml;

        public void SetDevicesStates4Xml(List<DeviceState4> devicesStates)
        {
            DevicesStates4Xml = DeviceState4.ToXml(devicesStates);
        }
        public List<DeviceState4> GetDevicesStates4()
        {
            return DeviceState4.ToDeviceStates4(DevicesStates4Xml);
        }

        /// <summary>
        /// Null clears both the XML and the legacy DeviceState; otherwise the legacy object gets
        /// the connected, ready, text and type values. DeviceType is kept separately on the
        /// ServerState.
        /// </summary>
        public void SetDeviceState4Xml(DeviceState4 deviceState)
        {
            DeviceState4Xml = deviceState == null ? null : deviceState.ToXml();
            if (deviceState == null)
            {
                DeviceState = null;
            }
            else
            {
                DeviceState = new DeviceState()
                {
                    DeviceConnected = deviceState.DeviceConnected,
                    DeviceReadyToSale = deviceState.DeviceReadyToSale,
                    EventText = deviceState.EventText,
                    EventType = deviceState.EventType
                };
            }
        }
        public DeviceState4 GetDeviceState4()
        {
            return DeviceState4.ToDeviceState4(DeviceState4Xml);
        }

    }

    #endregion
}
