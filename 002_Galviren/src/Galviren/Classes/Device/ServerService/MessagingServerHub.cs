/*
 * Connects a POS client or POS server to a messaging hub through a transport provider, exchanging
 * serialized Packet objects in both directions. Initialize must run once first: it creates an
 * MSSClient and gives it a callback for incoming packet text and a factory for the "reg"
 * registration packet. Each incoming packet is deserialized and used to update the stored server
 * and client state. A message is logged when the tracked state changes, and the packet is then
 * dispatched by its CommandText to the answer, exception, job or registration handlers. Every
 * outgoing packet is built by NewPacket, which adds the client key, the destination group, the
 * interest groups and values taken from the config. In server mode, received jobs are run against
 * POSServerBase, and the result goes back to the sender's client key as an "answer" or
 * "galviren-exception" packet.
 */
using Microsoft.AspNet.SignalR.Client.Transports;
using Newtonsoft.Json;
using Galviren.Classes.ProcessingData;
using Galviren.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Web;
using Tools;
using Tools.Xml.Serialization;

namespace Galviren.Classes.Device.ServerService
{
    /// <summary>
    /// hub for cummunication between pos clients and mirovik pos server over mulityhost server (mss) lib
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]  
    public class MessagingServerHub
    {
        #region Constants

        /// <summary>
        /// Fallback hub address that Initialize uses whenever the serverUrl it is given is null or
        /// empty.
        /// </summary>
        public const string DefaultMirovikServerUrl = "https://pos.cloud.example:8080/";

        #endregion
        #region Events    

        /// <summary>
        /// Tell that mirovik client was registered with new destination group
        /// </summary>
        public event ClientRegistrationSucessfullEventHandler ClientRegistrationSucessfullEvent;
        /// <summary>
        /// Recevie answer for job.
        /// This event is not in the main thread
        /// </summary>
        public event ReceiveAnswerEventHandler ReceiveAnswerEvent;

        #endregion

        #region Fields
        
        /// <summary>
        /// Last server state carried by an incoming packet; it stays null until a packet with
        /// ServerState arrives, and the log messages in ReceivePacket read its members.
        /// </summary>
        private ServerStateData mssServerStateData;
        /// <summary>
        /// Starts as an empty ClientStateData so that ClientState and the POSServerState lookups
        /// have an object before the first packet; UpdateClientState replaces it as a whole rather
        /// than changing it.
        /// </summary>
        private ClientStateData clientState = new ClientStateData();
        private List<string> interestGroups;
        /// <summary>
        /// Last state value that was logged, so ReceivePacket writes an information message only
        /// when the state changes, not on every packet.
        /// </summary>
        private ClientState lastState;
        #endregion

        #region Constructors

        /// <summary>
        /// A non-empty key is required because it is stamped as SourceClientKey on every outgoing
        /// packet and is the key used to find this client in incoming ClientsState and
        /// DestinationGroups.
        /// </summary>
        public MessagingServerHub(string clientKey)
        {
            if (string.IsNullOrEmpty(clientKey))
            {
                throw new ArgumentNullException("clientKey");
            }

            ClientKey = clientKey;

            // The update time starts at construction, so it holds a real time even before any
            // state packet has been received.
            ClientStateUpdateTime = DateTime.Now;
        }

        #endregion


        #region Properties

        public string ClientKey { get; set; }

        /// <summary>
        /// Set only by Initialize and cleared by Dispose; while it is null, the connection
        /// properties report false and every send does nothing.
        /// </summary>
        internal IMessagingHubTransportLayerProvider TransportProvider { get; private set; }

        /// <summary>
        /// State of mss server
        /// </summary>
        public ServerStateData MMSServerStateData
        {
            get
            {
                return this.mssServerStateData;
            }
            set
            {
                this.mssServerStateData = value;
            }
        }

        /// <summary>
        /// Gets state of pos server 
        /// </summary>
        public ClientState POSServerState
        {
            get
            {
                // Returns the stored state for the POS server destination group; it falls back to
                // None when no group is set (server mode never assigns one) or when the latest
                // client state has no entry for it.
                if(!string.IsNullOrEmpty(POSServerDestinationGroup) && ClientState.DestinationGroupsState.ContainsKey(POSServerDestinationGroup))
                {
                    return ClientState.DestinationGroupsState[POSServerDestinationGroup];
                }

                return Device.ServerService.ClientState.None;
            }
        }

        public IDictionary<string, object> POSServerStateValues
        {
            get
            {
                if (!string.IsNullOrEmpty(POSServerDestinationGroup) && ClientState.DestinationGroupsStateValues.ContainsKey(POSServerDestinationGroup))
                {
                    return ClientState.DestinationGroupsStateValues[POSServerDestinationGroup];
                }

                // A new empty dictionary is returned on each call, so changes a caller makes to it
                // are not kept.
                return new Dictionary<string, object>();
            }
        }

        /// <summary>
        /// Last client state
        /// </summary>
        public ClientStateData ClientState
        {
            get { return clientState; }
        }

        /// <summary>
        /// Last client state update time
        /// </summary>
        public DateTime ClientStateUpdateTime
        {
            get;
            private set;
        }

        /// <summary>
        /// Called from ReceivePacket when a packet holds an entry for ClientKey; it swaps the state
        /// object and stamps the time together.
        /// </summary>
        private void UpdateClientState(ClientStateData clientState)
        {
            this.clientState = clientState;
            ClientStateUpdateTime = DateTime.Now;
        }

        /// <summary>
        /// Pos server destination group
        /// </summary>
        public string POSServerDestinationGroup
        {
            get;
            private set;
        }

        public List<string> InterestGroups
        {
            get
            {
                // The list is built once, on first read, so it reflects IsServer and
                // POSServerDestinationGroup as they were at that moment; a client gets one entry
                // with its POS server group and a server gets an empty list.
                if (interestGroups == null)
                {
                    interestGroups = new List<string>();
                    if (!IsServer)
                    {
                        interestGroups.Add(this.POSServerDestinationGroup);
                    }
                }
                return interestGroups;
            }
            set
            {
                this.interestGroups = value;
            }
        }

        /// <summary>
        /// Determine if this class manage server notification or course.
        /// </summary>
        public bool IsServer
        {
            get;
            set;
        }

        public bool IsLisening
        {
            get
            {
                // True only while a transport exists and reports that it is connected; it turns
                // false as soon as Dispose clears the provider.
                return TransportProvider != null && TransportProvider.IsConnected;
            }
        }

        public bool IsConnected
        {
            get
            {
                return TransportProvider != null && TransportProvider.IsConnected;
            }
        }

        public bool IsDisconnected
        {
            get
            {
                // Also false when there is no provider, so before Initialize or after Dispose both
                // IsConnected and IsDisconnected are false.
                return TransportProvider != null && TransportProvider.IsDisconnected;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Disconnect without await.
        /// </summary>
        public void Dispose()
        {
            if (TransportProvider != null)
            {
                // The provider is detached first, so sends and state properties see no connection
                // right away; the old provider is then disposed on a background task with errors
                // swallowed, so the caller does not wait for teardown.
                var tp = TransportProvider;
                TransportProvider = null;

                GlobalGalviren.RunTask(() => {
                    try
                    {
                        tp.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                });
            }
        }

        public void Initialize(bool isServer, string destinationGroup, int? reconnectIntervalMiliseconds, string serverUrl, POSClientConfig config = null)
        {
            // A second call throws while a transport exists; once Dispose has cleared the
            // provider, the method can run again.
            if (TransportProvider != null)
            {
                throw new Exception("Calling initialization is not allowed twice or more times."); 
            }
            TransportProvider = new MSSClient();

            IsServer = isServer;
            // The destination group is used only in client mode; server mode leaves
            // POSServerDestinationGroup unset.
            if (!isServer)
            {
                POSServerDestinationGroup = destinationGroup;
            }

            try
            {
                if (string.IsNullOrEmpty(serverUrl))
                {
                    serverUrl = DefaultMirovikServerUrl;
                }

                // Surrounding whitespace is removed from the URL before it is passed to the
                // transport.
                serverUrl = serverUrl.Trim();

                // The transport receives a callback that passes the raw text of each incoming
                // packet to the string overload of ReceivePacket, a factory that builds a fresh
                // "reg" packet (the same command RegisterToHub sends), and the reconnect interval,
                // which may be null.
                TransportProvider.Initialize(serverUrl, (packetData) =>
                {
                    ReceivePacket(packetData);
                }, () =>
                {
                    Packet packet = NewPacket();
                    packet.CommandText = "reg";
                    return packet;
                }, reconnectIntervalMiliseconds);
            }
            catch (Exception ex)
            {
                // Failures during transport setup are reported but not rethrown, so the caller
                // gets no exception.
                GlobalGalviren.HandleException(ex, false);
            }
        }

        #region Receive

        /// <summary>
        /// Entry point for text from the transport: a null deserialization result counts as a
        /// format error, and any failure is logged together with the raw text instead of being
        /// passed back to the transport.
        /// </summary>
        private void ReceivePacket(string packetData)
        {
            try
            {
                Packet packet = Packet.Deserialize(packetData);
                if (packet == null)
                {
                    throw new Exception("Packet data hasn't valid format.");
                }
                ReceivePacket(packet);
            }
            catch (Exception ex)
            {
                GlobalGalviren.HandleException(ex, false, packetData);
            }
        }

        private void ReceivePacket(Packet packet)
        {
            try
            {
                if (packet == null)
                {
                    throw new Exception("Packet data hasn't valid format.");
                }

                // Server state is overwritten only when the packet carries it, so packets without
                // it keep the previous value.
                if (packet.ServerState != null)
                {
                    MMSServerStateData = packet.ServerState;
                }

                // Only this client's own entry in ClientsState is used; if the hub flags that
                // reregistration is required, a new "reg" packet is sent right away.
                if (packet.ClientsState != null && packet.ClientsState.ContainsKey(ClientKey))
                {
                    UpdateClientState(packet.ClientsState[ClientKey]);
                    if (this.ClientState.ReregistrationRequired)
                    {
                        RegisterToHub();
                    }
                }

                // In embedded mode the tracked value is the POS server's state for the destination
                // group, otherwise it is this client's own key state; for example, if several
                // packets in a row report the same ClientKeyState, only the first is logged, and
                // "(conf)" marks that reregistration is required.
                if (GlobalGalviren.Embedded)
                {
                    if (lastState != POSServerState)
                    {
                        GlobalGalviren.HandleMessage(TraceEventType.Information,
                            string.Format("{0} (v{1}):{2}. {3} POS Server: {4} {5}",
                                            MMSServerStateData.ServerName,
                                            MMSServerStateData.ServerVersion,
                                            MMSServerStateData.ServerState,
                                            ClientState.ClientKeyState,
                                            POSServerState.ToString(),
                                            ClientState.ReregistrationRequired ? "(conf)" : ""), false

                        );
                        lastState = POSServerState;
                    }
                }
                else
                {
                    if (lastState != this.ClientState.ClientKeyState)
                    {
                        GlobalGalviren.HandleMessage(TraceEventType.Information,
                            string.Format("{0} (v{1}):{2}. {3} {4}",
                                            MMSServerStateData.ServerName,
                                            MMSServerStateData.ServerVersion,
                                            MMSServerStateData.ServerState,
                                            ClientState.ClientKeyState,
                                            ClientState.ReregistrationRequired ? "(conf)" : ""), false

                        );
                        lastState = ClientState.ClientKeyState;
                    }
                }

                // Dispatch happens after the state updates, so handlers see the new ClientState;
                // "state-info" needs nothing further because its state was already applied above,
                // and both exception commands share one handler.
                switch (packet.CommandText)
                {
                    case "state-request":
                        RegisterToHub();
                        break;
                    case "answer":
                        ReceiveAnswer(packet);
                        break;
                    case "mss-exception":
                        ReceiveException(packet);
                        break;
                    case "galviren-exception":
                        ReceiveException(packet);
                        break;
                    case "job":
                        ReceiveJob(packet);
                        break;
                    case "get-free-destination-group":
                        {
                            // The new group is read from the packet data, logged, and passed to
                            // ClientRegistrationSucessfullEvent subscribers.
                            GlobalGalviren.ServerManager.LogAction(string.Format(Resources.MSS_NewRegistration, packet.Data["new-destination-group"].ToString()));

                            if (ClientRegistrationSucessfullEvent != null)
                            {
                                ClientRegistrationSucessfullEvent(this, new ClientRegistrationSucessfullEventArgs() {NewDestinationGroup = packet.Data["new-destination-group"].ToString()});
                            }
                        }
                        break;
                    case "state-info":
                        break;
                    default:
                        // Any command not listed above goes to the handlers in
                        // UnknownJobReceiveHandler.
                        ReceiveUnknownJob(packet);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure while handling the packet is reported together with the packet and
                // is not rethrown.
                GlobalGalviren.HandleException(ex, false, packet);
            }
        }

        /// <summary>
        /// Returns a null task instead of throwing when there is no transport; every sender in this
        /// class ignores the returned task, so sends are fire-and-forget.
        /// </summary>
        private Task InvokeSendPacket(Packet packet)
        {
            if (TransportProvider == null)
            {
                return null;
            }
            else
            {
                return TransportProvider.SendPacket(packet);
            }
        }

        #region Clients

        private void ReceiveAnswer(Packet packet)
        {
            try
            {
                // A packet is accepted only when it is addressed to this client's key or to the
                // configured Mirovik destination group; other packets are dropped and logged only
                // when IsDebugMSS is set.
                if (!packet.DestinationGroups.Contains(ClientKey) && !packet.DestinationGroups.Contains(GlobalGalviren.Config.MirovikDestinationGroup))
                {
                    if (GlobalGalviren.IsDebugMSS)
                    {
                        GlobalGalviren.HandleMessage(TraceEventType.Information, "Receive job not for client but for: " + GlobalGalviren.Join(packet.DestinationGroups, ","), false);
                    }
                    return;
                }
                // The answer job is base64 text under "answer", decoded with Encoding.Default to
                // match SendAnswer; the event is raised on the transport's thread with a null
                // exception.
                GalvirenJob job = GalvirenJob.DeserializeFromBase64(GlobalGalviren.ToStringOrDefault(packet.Data["answer"]), Encoding.Default);

                if (ReceiveAnswerEvent != null)
                {
                    ReceiveAnswerEvent(packet, job, null);
                }
            }
            catch (Exception ex)
            {
                GlobalGalviren.HandleException(ex, false, packet);
            }
        }

        private void ReceiveException(Packet packet)
        {
            try
            {
                if (!packet.DestinationGroups.Contains(ClientKey) && !packet.DestinationGroups.Contains(GlobalGalviren.Config.MirovikDestinationGroup))
                {
                    if (GlobalGalviren.IsDebugMSS)
                    {
                        GlobalGalviren.HandleMessage(TraceEventType.Information, "Receive job not for client but for: " + GlobalGalviren.Join(packet.DestinationGroups, ","), false);
                    }
                    return;
                }
                // An error can arrive as an MSS exception object under "mss-exception" or as a
                // base64 GalvirenMirovikException under "galviren-exception"; the latter is
                // preferred, and the former is converted keeping only EventType and Message.
                MessagingSystemException msException = DictionaryExtensions.TryGetValue(packet.Data, "mss-exception") as MessagingSystemException;
                GalvirenJob job = GalvirenJob.DeserializeFromBase64(GlobalGalviren.ToStringOrDefault(packet.Data["job"]), Encoding.Default);

                GalvirenMirovikException sarException = GalvirenMirovikException.DeserializeFromBase64(GlobalGalviren.ToStringOrDefault(DictionaryExtensions.TryGetValue(packet.Data, "galviren-exception")), Encoding.Default);
                if (msException != null && sarException == null)
                {
                    sarException = new GalvirenMirovikException() { EventType = msException.EventType, Message = msException.Message };
                }

                // With no job and no task guid, nothing links the error to a pending request, so
                // it is only shown as a message; otherwise listeners get the job, which may be
                // null, together with the exception.
                if (job == null && string.IsNullOrEmpty(sarException.TaskGuid))
                {
                    GlobalGalviren.HandleMessage(sarException.EventType, sarException.Message, false, false, packet);
                    return;
                }

                if (ReceiveAnswerEvent != null)
                {
                    ReceiveAnswerEvent(packet, job, sarException);
                }
            }
            catch (Exception ex)
            {
                GlobalGalviren.HandleException(ex, false, packet);
            }
        }

        #endregion

        #region Server

        private void ReceiveJob(Packet packet)
        {
            try
            {
                // Same addressing filter as for answers, but here a rejected packet is always
                // logged.
                if (!packet.DestinationGroups.Contains(ClientKey) && !packet.DestinationGroups.Contains(GlobalGalviren.Config.MirovikDestinationGroup))
                {
                    GlobalGalviren.HandleMessage(TraceEventType.Information, "Receive job not for client but for: " + GlobalGalviren.Join(packet.DestinationGroups, ","), false);
                    return;
                }

                // When no POM server URL is configured, the one carried in the job packet is
                // adopted and the config is saved; any failure, including a missing key, is
                // ignored, and this happens before the job is decoded.
                if (string.IsNullOrEmpty(GlobalGalviren.Config.PomServerUrl))
                {
                    try
                    {
                        GlobalGalviren.Config.PomServerUrl = packet.Data["PomServerUrl"].ToString();
                        GlobalGalviren.Config.Save();
                    }
                    catch (Exception)
                    {
                    }
                }

                GalvirenJob job = GalvirenJob.DeserializeFromBase64(packet.Data["job"].ToString(), Encoding.Default);
                // The answer starts with only the incoming task guid so the requester can match
                // it; the command branch below fills in the result.
                GalvirenJob answer = new GalvirenJob() { TaskGuid = job.TaskGuid };

                // An empty entry is logged first, then a progress entry with the sender's key and
                // the task guid.
                LogClientRequest("");
                try
                {
                    bool sendAnswer = true;
                    try
                    {
                        LogClientRequest(string.Format(Resources.MSS_ActionInProgress, packet.SourceClientKey, job.TaskGuid));
                        // "SendXml" forwards the XmlTask to POSServerBase.SendXml after marking
                        // its source as MirovikServer, "TestServer" tests the device, and
                        // "GetServerAppVersion" returns this version with no device type; any
                        // other name throws and is turned into an exception reply.
                        if (job.CommandName == "SendXml")
                        {
                            if (job.XmlTask != null)
                            {
                                job.XmlTask.SourceServerType = ListeningServerType.MirovikServer;
                                // Async display commands still run but send no reply; for example,
                                // an async DisplayTotal produces no answer packet, while a
                                // synchronous DisplayTotal, or any other async command, is
                                // answered.
                                if (job.XmlTask.IsAsync)
                                {
                                    if (job.XmlTask.Command.HasValue)
                                    {
                                        switch(job.XmlTask.Command.Value)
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
                            }
                            answer.ServerAnswer = POSServerBase.SendXml(job.XmlTask, null);
                        }
                        else if (job.CommandName == "TestServer")
                        {
                            if (job.XmlTask != null)
                            {
                                job.XmlTask.SourceServerType = ListeningServerType.MirovikServer;
                            }
                            answer.ServerState = POSServerBase.TestServerDevice(job.XmlTask);
                        }
                        else if (job.CommandName == "GetServerAppVersion")
                        {
                            answer.ServerState = new ServerState()
                            {
                                DeviceType = DeviceType.None,
                                ServerVersion = GlobalGalviren.GalvirenVersion
                            };
                        }
                        else
                        {
                            throw new Exception(string.Format("Unknown command name {0}.", job.CommandName));
                        }
                    }
                    catch (Exception ex)
                    {
                        // A command failure is logged and sent to the requester as an Error with
                        // the task guid; the early return prevents a normal answer from also being
                        // sent.
                        GlobalGalviren.HandleException(ex, false, packet);
                        SendException(packet.SourceClientKey, job, new GalvirenMirovikException() { EventType = TraceEventType.Error, Message = ex.Message, TaskGuid = job.TaskGuid });
                        return;
                    }
                    if (sendAnswer)
                    {
                        SendAnswer(packet.SourceClientKey, answer);
                    }
                }
                finally
                {
                    // The progress reset in the finally block runs on success, on the error reply
                    // and on the no-reply path.
                    GlobalGalviren.ShowProgress(0);
                }
            }
            catch (Exception ex)
            {
                GlobalGalviren.HandleException(ex, false, packet);
            }
        }

        /// <summary>
        /// Public list of handlers for unrecognized commands; each is started asynchronously
        /// through delegate BeginInvoke without EndInvoke, so their exceptions never reach this
        /// class and their order of completion is not fixed.
        /// </summary>
        public List<Action<Packet>> UnknownJobReceiveHandler = new List<Action<Packet>>();

        private void ReceiveUnknownJob(Packet packet)
        {
            foreach (Action<Packet> eventHandler in UnknownJobReceiveHandler)
            {
                eventHandler.BeginInvoke(packet, null, null);
            }
        }

        #endregion

        #endregion

        #region Send

        private Packet NewPacket()
        {
            // The default target is the POS server destination group, used for client-originated
            // packets (reg, job, state-request, free-group request), while answers and exceptions
            // go to the sender's key.
            return NewPacket(this.POSServerDestinationGroup);
        }

        private Packet NewPacket(string destinationGroup)
        {
            // Every packet gets a new guid, a single destination group, empty Data and
            // StateValues, the creation time, the trimmed client key, the PosClient app type and
            // this version.
            Packet packet = new Packet()
            {
                Guid = Guid.NewGuid().ToString(),
                DestinationGroups = new List<string> { GlobalGalviren.TrimOrDefault(destinationGroup) },
                Data = new Dictionary<string, object>(),
                StateValues = new Dictionary<string, object>(),
                CommandText = "",
                CreationTime = DateTime.Now,
                SourceClientKey = GlobalGalviren.TrimOrDefault(ClientKey),
                ClientAppType = (int)ClientAppType.PosClient,
                ClientVersion = GlobalGalviren.GalvirenVersion
            };

            if (!string.IsNullOrEmpty(GlobalGalviren.KelpDBGuid))
            {
                packet.Data.Add("KelpDBGuid", GlobalGalviren.KelpDBGuid);
            }

            // Reading InterestGroups here triggers its one-time build; for example, groups A and B
            // are sent as "A;B".
            if(InterestGroups != null && InterestGroups.Count > 0)
            {
                packet.Data.Add("InterestGroups", GlobalGalviren.Join(InterestGroups, ";"));
            }

            if (!string.IsNullOrEmpty(GlobalGalviren.Config.PomServerUrl))
            {
                packet.Data.Add("PomServerUrl", GlobalGalviren.Config.PomServerUrl);
            }

            // In server mode the packet also announces the subscribed Mirovik group and lists the
            // guids of queued jobs separated by ';'; none of the keys added here are reused by the
            // senders below, so their Add calls cannot collide.
            if (IsServer)
            {
                packet.Data.Add("SubscribedGroups", GlobalGalviren.TrimOrDefault(GlobalGalviren.Config.MirovikDestinationGroup));
                packet.StateValues.Add("EnqueuedJobs", GlobalGalviren.Join(GlobalGalviren.ServerManager.JobQueue.EnqueuedGuids, ";"));
            }

            return packet;
        }

        /// <summary>
        /// Register to fegry server with client key
        /// </summary>
        public void RegisterToHub()
        {
            Packet packet = NewPacket();
            packet.CommandText = "reg";

            InvokeSendPacket(packet);
        }

        /// <summary>
        /// Addressed to the requester's client key and serialized with Encoding.Default, matching
        /// how ReceiveAnswer decodes it.
        /// </summary>
        private void SendAnswer(string destinationClientKey, GalvirenJob job)
        {
            Packet packet = NewPacket(destinationClientKey);
            packet.CommandText = "answer";
            packet.Data.Add("answer", job.SerializeToBase64(Encoding.Default));

            InvokeSendPacket(packet);
        }

        /// <summary>
        /// Sent to the POS server group; its result comes back through ReceiveAnswerEvent as an
        /// "answer" or exception packet addressed to ClientKey.
        /// </summary>
        public void SendJob(GalvirenJob job)
        {
            Packet packet = NewPacket();
            packet.CommandText = "job";
            packet.Data.Add("job", job.SerializeToBase64(Encoding.Default));

            InvokeSendPacket(packet);
        }

        /// <summary>
        /// The job and the exception are both serialized under the keys that ReceiveException
        /// reads.
        /// </summary>
        public void SendException(string destinationClientKey, GalvirenJob job, GalvirenMirovikException ex)
        {
            Packet packet = NewPacket(destinationClientKey);
            packet.CommandText = "galviren-exception";
            packet.Data.Add("job", job.SerializeToBase64(Encoding.Default));
            packet.Data.Add("galviren-exception", ex.SerializeToBase64(Encoding.Default));

            InvokeSendPacket(packet);
        }

        /// <summary>
        /// A packet with this same command is handled in ReceivePacket, which logs the new group
        /// and raises ClientRegistrationSucessfullEvent.
        /// </summary>
        public void GetFreeDestinationGroup()
        {
            Packet packet = NewPacket();
            packet.CommandText = "get-free-destination-group";

            InvokeSendPacket(packet);
        }

        /// <summary>
        /// Sends "state-request" to the POS server group; an instance of this class that receives
        /// that command replies by sending a "reg" packet.
        /// </summary>
        public void InvokeControlClientActivity()
        {
            Packet packet = NewPacket();
            packet.CommandText = "state-request";

            InvokeSendPacket(packet);
        }

        #endregion
        #endregion

        #region Files

        /// <summary>
        /// Inside an HTTP request the message gets the remote host address as a prefix, as "host:
        /// message"; logging errors are reported and not rethrown.
        /// </summary>
        private void LogClientRequest(string message)
        {
            try
            {
                if (HttpContext.Current != null && HttpContext.Current.Request != null)
                {
                    message = string.Format("{1}: {0}", message, HttpContext.Current.Request.UserHostAddress);
                }
                GlobalGalviren.ServerManager.LogAction(message);
            }
            catch (Exception ex)
            {
                GlobalGalviren.HandleException(ex, false, message);
            }
        }

        #endregion

        /// <summary>
        /// Carries the destination group that ReceivePacket read from a
        /// "get-free-destination-group" packet.
        /// </summary>
        public class ClientRegistrationSucessfullEventArgs
        {
            /// <summary>
            /// New client destination group
            /// </summary>
            public string NewDestinationGroup { get; set; }
        }

        /// <summary>
        /// Event handler for ClientRegistrationSucessfullEvent
        /// </summary>
        /// <param name="sender">Mirovik server</param>
        /// <param name="e">Arguments of event</param>
        public delegate void ClientRegistrationSucessfullEventHandler(object sender, ClientRegistrationSucessfullEventArgs e);

        /// <summary>
        /// Event handler for ReceiveAnswerEvent
        /// </summary>
        /// <param name="packet">Incoming message</param>
        /// <param name="job">Object for job. Can be null than exeption it is not null</param>
        /// <param name="ex">Object of occured exeption. Can be null if noe occured</param>
        public delegate void ReceiveAnswerEventHandler(Packet packet, GalvirenJob job, GalvirenMirovikException ex);
    }
}
