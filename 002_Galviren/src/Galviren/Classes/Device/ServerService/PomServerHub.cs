/*
 * Runs the client end of the SignalR channel that PomHub serves, and executes POS work requested
 * over it. Initialize builds the HubConnection with the Authorization and InstanceID headers the
 * hub checks, and registers the "Packet" and "Ping" callbacks; it does not start the connection.
 * Incoming packets are parsed on a background task and dispatched by CommandText. "job" runs a POS
 * command and replies with "answer", "job-status" or "galviren-exception" packets addressed to the
 * sender's SourceClientKey. Outgoing packets come from NewPacket and go through InvokeSendPacket.
 * Dispose sends "disconnect" when connected and clears the connection so Initialize may run again.
 */
using Microsoft.AspNet.SignalR.Client;
using Galviren.Classes;
using Galviren.Classes.Device;
using Galviren.Classes.ProcessingData;
using Galviren.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Galviren.Classes.Device.ServerService
{
    [ComVisible(false)]
    public class PomServerHub
    {
        /// <summary>
        /// The exception argument is null for normal answers. ReceiveException passes a non-null
        /// one when it reports a failure.
        /// </summary>
        public delegate void ReceiveAnswerEventHandler(Packet packet, GalvirenJob job, GalvirenMirovikException ex);

        public delegate void ClientRegistrationSucessfullEventHandler(object sender, ClientRegistrationSucessfullEventArgs e);

        /// <summary>
        /// Set by Initialize only when a token is given. It serves as every packet's
        /// SourceClientKey, as the default destination in NewPacket, and as one of the two groups
        /// the Receive methods accept.
        /// </summary>
        public string ClientKey { get; set; }

        internal HubConnection TransportProvider { get; private set; }

        internal IHubProxy HubProxy { get; set; }

        public bool IsServer { get; set; }

        /// <summary>
        /// Also true while connecting or reconnecting, unlike IsConnected. It is false before
        /// Initialize and after Dispose.
        /// </summary>
        public bool IsLisening
        {
            get { return TransportProvider != null && (TransportProvider.State == ConnectionState.Connected || TransportProvider.State == ConnectionState.Connecting || TransportProvider.State == ConnectionState.Reconnecting); }
        }

        public bool IsConnected
        {
            get { return TransportProvider != null && TransportProvider.State == ConnectionState.Connected; }
        }

        /// <summary>
        /// False when no connection exists, so an uninitialized instance reports neither connected
        /// nor disconnected.
        /// </summary>
        public bool IsDisconnected
        {
            get { return TransportProvider != null && TransportProvider.State == ConnectionState.Disconnected; }
        }

        /// <summary>
        /// The disconnect packet and disposal run on a background task that this method blocks on.
        /// Errors there are swallowed so teardown continues.
        /// </summary>
        public void Dispose()
        {
            if (TransportProvider != null && TransportProvider.State == ConnectionState.Connected)
            {
                // Captures the current connection and proxy so the task works on them even though
                // the properties are nulled below.
                var currentTransportProvider = TransportProvider;
                var currentHubProxy = HubProxy;
                GlobalGalviren.RunTask(() =>
                {
                    try
                    {
                        if (currentTransportProvider.State == ConnectionState.Connected)
                        {
                            Packet p = NewPacket();
                            p.CommandText = "disconnect";
                            currentHubProxy.Invoke("Packet", p.Serialize()).Wait();
                        }
                    }
                    catch (Exception)
                    {
                    }

                    try
                    {
                        currentTransportProvider.Dispose();
                    }
                    catch (Exception)
                    {
                    }

                }).Wait();
                TransportProvider.Stop();
            }

            // Clearing TransportProvider lets a later Initialize pass its guard against being
            // called twice.
            TransportProvider?.Dispose();
            TransportProvider = null;
            HubProxy = null;
        }

        /// <summary>
        /// Does nothing beyond storing the flag when isServer is false, so HubProxy stays null and
        /// every send returns at once. A second call while a connection exists throws, and an
        /// invalid absolute URL throws with a resource message.
        /// </summary>
        public void Initialize(bool isServer, string accessToken, int? reconnectIntervalMiliseconds, string serverUrl)
        {
            IsServer = isServer;
            if (IsServer)
            {
                if (TransportProvider != null)
                {
                    throw new System.Exception("Calling initialization is not allowed twice or more times.");
                }

                if (!Uri.TryCreate(serverUrl, UriKind.Absolute, out var uri))
                {
                    throw new System.Exception(Resources.MSS_URLInvalidConfig);
                }

                if (!uri.OriginalString.Contains("signalr"))
                {
                    uri = new Uri((GlobalGalviren.IsDebugMode ? uri.Scheme : "https") + "://" + uri.DnsSafeHost + (uri.Port == 80 ? "" : ":" + uri.Port) + "/signalr");
                }

                TransportProvider = new HubConnection(uri.AbsoluteUri);
                TransportProvider.TransportConnectTimeout = TimeSpan.FromMilliseconds(GlobalGalviren.Config.PomServerTransportTimeout);
                
                if (!string.IsNullOrEmpty(accessToken))
                {
                    ClientKey = accessToken;
                    // PomHub unescapes this value and strips its first four characters, "key=", to
                    // get the token back.
                    TransportProvider.Headers.Add("Authorization", Uri.EscapeDataString("key=" + accessToken.Trim()));
                }
                if (!string.IsNullOrEmpty(GlobalGalviren.Config.ServerClientKey))
                {
                    // PomHub rejects a connection whose unescaped InstanceID is shorter than 16
                    // characters or absent.
                    TransportProvider.Headers.Add("InstanceID", Uri.EscapeDataString(GlobalGalviren.Config.ServerClientKey.Trim()));
                }
                HubProxy = TransportProvider.CreateHubProxy("PomHub");
                // Incoming "Packet" calls carry the serialized packet text, which is handled off
                // the SignalR thread by ReceivePacket(string).
                HubProxy.On<string>("Packet", packetData => ReceivePacket(packetData));
                HubProxy.On("Ping", () => Ping());
            }
        }

        private void Ping()
        {
            GlobalGalviren.ServerManager.LogAction(string.Format("Ping from server recieved."));
        }

        /// <summary>
        /// Returns immediately. Parsing and dispatch run on a background task, and failures are
        /// reported with the raw text.
        /// </summary>
        private void ReceivePacket(string packetData)
        {
            GlobalGalviren.RunTask(() =>
            {
                try
                {
                    var packet = Packet.Deserialize(packetData);
                    if (packet == null)
                    {
                        throw new System.Exception("Packet data hasn't valid format.");
                    }
                    ReceivePacket(packet);
                }
                catch (System.Exception ex)
                {
                    GlobalGalviren.HandleException(ex, false, packetData);
                }
            });

        }

        /// <summary>
        /// Dispatches by CommandText. "disconnect" and "reconnect" act on the local server,
        /// "answer", "mss-exception" and "job" first check the destination groups, and anything
        /// unmatched goes to the UnknownJobReceiveHandler callbacks.
        /// </summary>
        private void ReceivePacket(Packet packet)
        {
            try
            {
                if (packet == null)
                {
                    throw new Exception("Packet data hasn't valid format.");
                }

                // Packets for "state-info" and "galviren-exception" are received and deliberately
                // ignored. Any unrecognised command goes to the unknown-job callbacks.
                switch (packet.CommandText)
                {
                    case "disconnect":
                        {
                            ReceiveDisconnect(packet);
                            break;
                        }
                    case "reconnect":
                        {
                            ReceiveReconnect(packet);
                            break;
                        }
                    case "answer":
                        {
                            ReceiveAnswer(packet);
                            break;
                        }
                    case "mss-exception":
                        {
                            ReceiveException(packet);
                            break;
                        }
                    case "job":
                        {
                            ReceiveJob(packet);
                            break;
                        }
                    case "state-info":
                        {
                            break;
                        }
                    case "galviren-exception":
                        {
                            break;
                        }
                    default:
                        ReceiveUnknownJob(packet);
                        break;
                }
            }
            catch (Exception ex)
            {
                GlobalGalviren.HandleException(ex, false, packet);
            }
        }

        /// <summary>
        /// A null HubProxy makes this a silent no-op, which happens before Initialize, after
        /// Dispose, or when not running as server. The packet is serialized on the caller's thread
        /// and sent on a background task. A failed send is only reported as a warning, and nothing
        /// is retried.
        /// </summary>
        internal void InvokeSendPacket(Packet packet)
        {
            if (HubProxy == null) return;

            var data = packet.Serialize();
            if (GlobalGalviren.IsDebugMSS)
            {
                GlobalGalviren.HandleMessage(TraceEventType.Information, "Data to send lenght " + data.Length.ToString(), false);
            }

            GlobalGalviren.RunTask(() =>
            {
                try
                {
                    HubProxy.Invoke("Packet", data).Wait();
                }
                catch
                {
                    GlobalGalviren.HandleMessage(TraceEventType.Warning, $"Nepodarilo sa odoslat udaje na server. Spojenie nie je aktívne", false);
                }
            });

        }
        /// <summary>
        /// The returned task is not awaited, so a failed ping goes unreported here.
        /// </summary>
        public void InvokePing()
        {
            if (HubProxy == null) return;
            HubProxy.Invoke("Ping");
        }

        public event ClientRegistrationSucessfullEventHandler ClientRegistrationSucessfullEvent;

        public event ReceiveAnswerEventHandler ReceiveAnswerEvent;


        /// <summary>
        /// Raises ReceiveAnswerEvent with the job decoded from the "answer" entry, which is the key
        /// SendAnswer on the sending side writes. The exception argument is null.
        /// </summary>
        private void ReceiveAnswer(Packet packet)
        {
            try
            {
                // A packet is accepted when its destination groups include this ClientKey or the
                // configured PomAccessToken. Otherwise it is dropped, with a log line only in MSS
                // debug mode.
                if (!packet.DestinationGroups.Contains(ClientKey) && !packet.DestinationGroups.Contains(GlobalGalviren.Config.PomAccessToken))
                {
                    if (GlobalGalviren.IsDebugMSS)
                    {
                        GlobalGalviren.HandleMessage(TraceEventType.Information, "Receive job not for client but for: " + GlobalGalviren.Join(packet.DestinationGroups, ","), false);
                    }
                    return;
                }

                {
                    var job = GalvirenJob.DeserializeFromBase64(packet.Data["answer"].ToStringOrDefault());
                    if (ReceiveAnswerEvent != null)
                    {
                        ReceiveAnswerEvent(packet, job, null);
                    }
                    
                }

            }
            catch (Exception ex)
            {
                GlobalGalviren.HandleException(ex, false, packet);
            }
        }

        /// <summary>
        /// Stops the local server at once and restarts it on a background task after
        /// "time-reconnect" milliseconds. A missing or non-integer value falls back to 10000. The
        /// message shows whole seconds, so 15000 displays "15" and 1500 displays "1".
        /// </summary>
        private void ReceiveReconnect(Packet packet)
        {
            try
            {
                {
                    GlobalGalviren.HandleMessage(TraceEventType.Information, Resources.Pom_Reconnect, false);

                    GlobalGalviren.ServerManager.StopServer();

                    int time = 10000;
                    try
                    {
                        if (!int.TryParse(packet.Data["time-reconnect"].ToStringOrDefault(), out time))
                        {
                            time = 10000;
                        }
                    }
                    catch (Exception)
                    {
                        time = 10000;
                    }
                    GlobalGalviren.HandleMessage(TraceEventType.Information, string.Format(Resources.Pom_ReconnectCas, (time / 1000).ToString()), false);

                    GlobalGalviren.RunTask(() =>
                    {
                        System.Threading.Thread.Sleep(time);
                        GlobalGalviren.ServerManager.StartServer();
                    });

                }
            }
            catch (Exception ex)
            {
                GlobalGalviren.HandleException(ex, false, packet);
            }
        }

        /// <summary>
        /// Builds the message to show from the packet's "galviren-exception" entry or, failing
        /// that, from its "text" entry. It stops the local server before showing the message.
        /// PomHub.ClientDisconnect fills only "text".
        /// </summary>
        private void ReceiveDisconnect(Packet packet)
        {
            try
            {
                {
                    string disconnectedText;
                    try
                    {
                        // A missing key lands in the catch and uses the resource text. A
                        // non-string value yields null instead.
                        disconnectedText = packet.Data["text"] as string;
                    }
                    catch (Exception)
                    {
                        disconnectedText = Resources.MSS_UnknowDisconnected;
                    }

                    GalvirenMirovikException ex;
                    try
                    {
                        ex = GalvirenMirovikException.DeserializeFromBase64(packet.Data["galviren-exception"].ToStringOrDefault()) as GalvirenMirovikException;
                    }
                    catch (Exception)
                    {
                        ex = null;
                    }

                    // With no encoded exception, the text is wrapped as an Error-level exception
                    // so both sources are shown the same way.
                    if (disconnectedText != null && ex == null)
                    {
                        ex = new GalvirenMirovikException
                        {
                            EventType = TraceEventType.Error,
                            Message = disconnectedText
                        };
                    }

                    GlobalGalviren.ServerManager.StopServer();
                    GlobalGalviren.HandleMessage(ex.EventType, ex.Message, false, false, packet);

                }
            }
            catch (Exception ex)
            {
                GlobalGalviren.HandleException(ex, false, packet);
            }
        }

        /// <summary>
        /// The "mss-exception" entry is read as an object directly, while "job" and
        /// "galviren-exception" are base64-decoded. When only the former is present, its type and
        /// message are copied into a new exception.
        /// </summary>
        private void ReceiveException(Packet packet)
        {
            try
            {
                if (!packet.DestinationGroups.Contains(ClientKey) && !packet.DestinationGroups.Contains(GlobalGalviren.Config.PomAccessToken))
                {
                    if (GlobalGalviren.IsDebugMSS)
                    {
                        GlobalGalviren.HandleMessage(TraceEventType.Information, "Receive job not for client but for: " + GlobalGalviren.Join(packet.DestinationGroups, ","), false);
                    }
                    return;
                }

                {
                    MessagingSystemException mssEx = packet.Data["mss-exception"] as MessagingSystemException;
                    GalvirenJob job = GalvirenJob.DeserializeFromBase64(packet.Data["job"].ToStringOrDefault());
                    GalvirenMirovikException galvirenEx = GalvirenMirovikException.DeserializeFromBase64(packet.Data["galviren-exception"].ToStringOrDefault()) as GalvirenMirovikException;

                    if (mssEx != null && galvirenEx == null)
                    {
                        galvirenEx = new GalvirenMirovikException
                        {
                            EventType = mssEx.EventType,
                            Message = mssEx.Message
                        };
                    }

                    // With no job and no task GUID, nobody is waiting for the reply, so the
                    // message is shown locally. This path assumes galvirenEx is non-null.
                    if (job == null && string.IsNullOrEmpty(galvirenEx.TaskGuid))
                    {
                        //nie je kam odpovedat, zobrazit to na pokladnici
                        GlobalGalviren.HandleMessage(galvirenEx.EventType, galvirenEx.Message, false, false, packet);
                    }
                    else
                    {
                        if (ReceiveAnswerEvent != null)
                        {
                            ReceiveAnswerEvent(packet, job, galvirenEx);
                        }
                        
                    }

                }
            }
            catch (Exception ex)
            {
                GlobalGalviren.HandleException(ex, false, packet);
            }
        }

        /// <summary>
        /// Runs a job requested by another client and replies to the packet's SourceClientKey. The
        /// reply job carries only the request's TaskGuid plus the result. An error sends a
        /// "galviren-exception" instead of an answer.
        /// </summary>
        private void ReceiveJob(Packet packet)
        {
            try
            {
                if (!packet.DestinationGroups.Contains(ClientKey) && !packet.DestinationGroups.Contains(GlobalGalviren.Config.PomAccessToken))
                {
                    // Unlike ReceiveAnswer and ReceiveException, this rejection is always logged,
                    // not only in debug mode.
                    GlobalGalviren.HandleMessage(TraceEventType.Information, "Receive job not for client but for: " + GlobalGalviren.Join(packet.DestinationGroups, ","), false);
                    return;
                }

                var receivedJob = GalvirenJob.DeserializeFromBase64(packet.Data["job"].ToString());
                GalvirenJob job = new GalvirenJob { TaskGuid = receivedJob.TaskGuid };

                // A blank entry is logged before the in-progress line, prefixed with the caller's
                // address when an HTTP context exists.
                LogClientRequest("");
                try
                {
                    // An answer is suppressed for asynchronous display commands and whenever
                    // SendXml returns no answer. In those cases the requester only gets what
                    // SendTaskStatus sends.
                    bool sendAnswer = true;
                    try
                    {
                        LogClientRequest(string.Format(Resources.MSS_ActionInProgress, packet.SourceClientKey, receivedJob.TaskGuid));
                        if (receivedJob.CommandName == "SendXml")
                        {
                            if (receivedJob.XmlTask != null)
                            {
                                receivedJob.XmlTask.SourceServerType = ListeningServerType.PomServer;// naplni sa ak ide o zariadenia ktore sa kontroluju cez posserver
                                if (receivedJob.XmlTask.IsAsync && receivedJob.XmlTask.Command.HasValue)
                                {
                                    switch (receivedJob.XmlTask.Command.Value)
                                    {
                                        case Command.DisplayClear:
                                        case Command.DisplayRunDemo:
                                        case Command.DisplaySaleItem:
                                        case Command.DisplayShowText:
                                        case Command.DisplayTotal:
                                            sendAnswer = false;
                                            break;
                                    }
                                }
                            }
                            // The callback lets the POS layer report progress or completion for
                            // this task straight to the requester while the command runs.
                            job.ServerAnswer = POSServerBase.SendXml(receivedJob.XmlTask, (xmlTask, isDone) => SendTaskStatus(xmlTask, isDone, packet.SourceClientKey));
                            if (job.ServerAnswer == null)
                            {
                                sendAnswer = false;
                            }
                        }
                        else if (receivedJob.CommandName == "TestServer" )
                        {
                            if (receivedJob.XmlTask != null)
                            {
                                receivedJob.XmlTask.SourceServerType = ListeningServerType.PomServer;// naplni sa ak ide o zariadenia ktore sa kontroluju cez posserver
                            }
                            // A TestServer job returns device state rather than server answers,
                            // and may pass a null task.
                            job.ServerState = POSServerBase.TestServerDevice(receivedJob.XmlTask);
                        }
                        else if (receivedJob.CommandName == "GetServerAppVersion")
                        {
                            job.ServerState = new ServerState { DeviceType = DeviceType.None, ServerVersion = GlobalGalviren.GalvirenVersion };
                        }
                        else
                        {
                            // Unknown commands go through the catch below, so the requester
                            // receives a galviren-exception rather than silence.
                            throw new Exception($"Unknown command name {receivedJob.CommandName}.");
                        }
                    }
                    catch (Exception ex)
                    {
                        GlobalGalviren.HandleException(ex, false, packet);
                        // The reply uses the same TaskGuid so the requester can match the error to
                        // its pending job. The return skips SendAnswer, but the finally below
                        // still resets progress.
                        SendException(packet.SourceClientKey, receivedJob, new GalvirenMirovikException
                        {
                            EventType = TraceEventType.Error,
                            Message = ex.Message,
                            TaskGuid = receivedJob.TaskGuid
                        });
                        return;
                    }

                    if (sendAnswer)
                    {
                        SendAnswer(packet.SourceClientKey, job);
                    }
                }
                finally
                {
                    GlobalGalviren.ShowProgress(0);
                }
            }
            catch (Exception ex)
            {
                GlobalGalviren.HandleException(ex, false, packet);
            }
        }

        /// <summary>
        /// On completion it sends an "answer" built from the bill's returned answers, plus a
        /// GetLastBillNo entry when a new bill number exists. Before completion it sends a
        /// "job-status" carrying only the task's Guid. PomHub routes these two commands to the
        /// PomClient's answer and status handlers.
        /// </summary>
        private void SendTaskStatus(XmlTask task, bool isDone, string destinationGroup)
        {
            GalvirenJob job = new GalvirenJob() { TaskGuid = task.Guid };
            if (isDone)
            {
                var answers = new List<POSServerAnswer>();
                var returnedAnswers = task.Bill?.ReturnedAnswerCollection;
                if (returnedAnswers != null)
                {
                    foreach (var returnedAnswer in returnedAnswers)
                    {
                        answers.Add(POSServerAnswer.FromOdpoved(returnedAnswer, task.Bill));
                    }
                }
                // The lifted comparison is false when Bill is null, so no bill-number entry is
                // added then.
                if (task.Bill?.NewBillNo > 0)
                { 
                    answers.Add(new POSServerAnswer()
                    {
                        Command = Command.GetLastBillNo,
                        BillNoStr = task.Bill.NewBillNo.ToString()
                    });
                }

                job.ServerAnswer = answers.ToArray();
                SendAnswer(destinationGroup, job);
            }
            else
            {
                SendState(destinationGroup, job);
            }
        }

        /// <summary>
        /// Public list of callbacks for commands ReceivePacket does not recognise. Each registered
        /// callback receives the packet.
        /// </summary>
        public List<Action<Packet>> UnknownJobReceiveHandler = new List<Action<Packet>>();

        private void ReceiveUnknownJob(Packet packet)
        {
            foreach (var callback in UnknownJobReceiveHandler)
            {
                // BeginInvoke runs each callback asynchronously, so one slow or failing callback
                // does not block the others or the dispatcher.
                callback.BeginInvoke(packet, null, null);
            }
        }

        /// <summary>
        /// Tests the local devices and sends the result as a "status" packet addressed to this
        /// ClientKey. PomHub passes such packets to the PomClient's SetDevicesSates.
        /// </summary>
        public void SendDevicesStatus()
        {
            GalvirenJob job = new GalvirenJob() { TaskGuid = Guid.NewGuid().ToString() };
            job.CommandName = "TestServer";
            job.ServerState = POSServerBase.TestServerDevice(null);

            Packet newPacket = NewPacket(ClientKey);
            newPacket.CommandText = "status";
            newPacket.Data.Add("status", job.SerializeToBase64());
            InvokeSendPacket(newPacket);
        }

        private Packet NewPacket()
        {
            return NewPacket(ClientKey);
        }

        /// <summary>
        /// Fills the fields every outgoing packet needs: a new Guid, a single trimmed destination
        /// group, empty Data and StateValues, and this client's trimmed key as source. The
        /// KelpDBGuid entry is added only when that value is set.
        /// </summary>
        private Packet NewPacket(string destinationGroup)
        {
            Packet packet = new Packet();
            packet.Guid = System.Guid.NewGuid().ToString();
            packet.DestinationGroups = new List<string>() { destinationGroup.TrimOrDefault() };
            packet.Data = new System.Collections.Generic.Dictionary<string, object>();
            packet.StateValues = new System.Collections.Generic.Dictionary<string, object>();
            packet.CommandText = "";
            packet.CreationTime = DateTime.Now;
            packet.SourceClientKey = ClientKey.TrimOrDefault();
            packet.ClientAppType = 11000;
            packet.ClientVersion = GlobalGalviren.GalvirenVersion;
            if (!string.IsNullOrEmpty(GlobalGalviren.KelpDBGuid))
            {
                packet.Data.Add("KelpDBGuid", GlobalGalviren.KelpDBGuid);
            }
            return packet;
        }

        /// <summary>
        /// Sends a "reg" packet addressed to this client's own key.
        /// </summary>
        public void RegisterToHub()
        {
            var newPacket = NewPacket();
            newPacket.CommandText = "reg";
            InvokeSendPacket(newPacket);
        }

        private void SendAnswer(string destinationClientKey, GalvirenJob job)
        {
            var newPacket = NewPacket(destinationClientKey);
            newPacket.CommandText = "answer";
            newPacket.Data.Add("answer", job.SerializeToBase64());
            InvokeSendPacket(newPacket);
        }

        /// <summary>
        /// The job is base64-encoded under "job", the key ReceiveJob on the receiving side decodes.
        /// </summary>
        public void SendJob(GalvirenJob job)
        {
            var newPacket = NewPacket();
            newPacket.CommandText = "job";
            newPacket.Data.Add("job", job.SerializeToBase64());
            InvokeSendPacket(newPacket);
        }

        /// <summary>
        /// Writes both the failed job and the exception, each base64-encoded, addressed to the
        /// given client key.
        /// </summary>
        public void SendException(string destinationClientKey, GalvirenJob job, GalvirenMirovikException ex)
        {
            Packet newPacket = NewPacket(destinationClientKey);
            newPacket.CommandText = "galviren-exception";
            newPacket.Data.Add("job", job.SerializeToBase64());
            newPacket.Data.Add("galviren-exception", ex.SerializeToBase64());
            InvokeSendPacket(newPacket);
        }

        public void GetFreeDestinationGroup()
        {
            var newPacket = NewPacket();
            newPacket.CommandText = "get-free-destination-group";
            InvokeSendPacket(newPacket);
        }

        public void InvokeControlClientActivity()
        {
            var newPacket = NewPacket();
            newPacket.CommandText = "state-request";
            InvokeSendPacket(newPacket);
        }

        /// <summary>
        /// Carries the job under "job-status", matching the command name the hub routes to the
        /// status handler.
        /// </summary>
        private void SendState(string destinationClientKey, GalvirenJob job)
        {
            Packet newPacket = NewPacket(destinationClientKey);
            newPacket.CommandText = "job-status";
            newPacket.Data.Add("job-status", job.SerializeToBase64());
            InvokeSendPacket(newPacket);
        }

        /// <summary>
        /// Prefixes the message with the requesting host address when an HTTP context is present.
        /// Logging failures are reported and never propagate to the caller.
        /// </summary>
        private void LogClientRequest(string message)
        {
            try
            {
                var httpContext = System.Web.HttpContext.Current;
                if (httpContext != null && httpContext.Request != null)
                {
                    message = string.Format("{1}: {0}", message, httpContext.Request.UserHostAddress);
                }
                GlobalGalviren.ServerManager.LogAction(message);
            }
            catch (Exception ex)
            {
                GlobalGalviren.HandleException(ex, false, message);
            }
        }

        public class ClientRegistrationSucessfullEventArgs
        {
            public string NewDestinationGroup { get; set; }
        }
    }
}
