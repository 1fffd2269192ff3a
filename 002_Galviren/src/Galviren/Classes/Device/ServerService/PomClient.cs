/*
 * Sends device jobs over a SignalR hub to one client group and, for jobs that expect a reply,
 * blocks the caller until a matching answer arrives or a deadline passes. SendXml and TestServer
 * wrap a GalvirenJob, and SendJob registers it by TaskGuid, pushes it as a base64 packet and waits
 * on a per-job task. The hub handlers PomHub_ReceiveAnswerEvent and PomHub_ReceiveStatusEvent look
 * up that GUID: an answer releases the waiter and a status extends its deadline. A dictionary
 * shared through ClientStorage remembers every sent GUID with its send time, so late replies can
 * be recognised, and a background loop prunes it. Instances must be created through GetNewClient,
 * which sets the client key that every packet is addressed to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Galviren.Classes.Device.ServerService
{
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Threading.Tasks;

    using Microsoft.AspNet.SignalR;

    using Galviren.Classes.ProcessingData;
    using Galviren.Core;
    using Galviren.Properties;

    /// <summary>
    /// Instances exist only through GetNewClient, because the constructor is private.
    /// </summary>
    [ComVisible(false)]
    public class PomClient : IPOSClientCommunicator
    {
        #region Fields

        /// <summary>
        /// popisovac zaradenia.
        /// </summary>
        private OutputDevice outputDevice;

        /// <summary>
        /// Stored raw; the getter raises any value below 30000 ms before it is used.
        /// </summary>
        private int waitingTimeoutForAnswer;

        /// <summary>
        /// Lock that guards the one-time start of the cleanup loop; it is kept in ClientStorage, so
        /// every client in the same storage scope shares it.
        /// </summary>
        private static object InitPreviousWaitingTaskRemoverTaskLock
        {
            get
            {
                return ClientStorage.GetItem("PomClient.InitPreviousWaitingTaskRemoverTaskLock", () => { return new object(); });
            }
        }
        /// <summary>
        /// Flag kept in ClientStorage: 0 until a constructor has started the cleanup loop, then 1.
        /// </summary>
        private static int InitPreviousWaitingTaskRemoverTask
        {
            get
            {
                return ClientStorage.GetItem("InitPreviousWaitingTaskRemoverTask", () => { return 0; });
            }
            set
            {
                ClientStorage.SetItem("InitPreviousWaitingTaskRemoverTask", value);
            }
        }

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// The flag is checked once without the lock and once inside it, so the common path takes
        /// no lock and two concurrent constructors still start only one loop.
        /// </summary>
        private PomClient()
        {
            if (InitPreviousWaitingTaskRemoverTask == 0)
            {
                lock (InitPreviousWaitingTaskRemoverTaskLock)
                {
                    if (InitPreviousWaitingTaskRemoverTask == 0)
                    {

                        // The flag is set before the task is queued, so a constructor running
                        // during RunTask does not start a second loop.
                        InitPreviousWaitingTaskRemoverTask = 1;
                        var  action = new Action(() => 
                        {
                            // The loop never ends; every 10 minutes it drops sent-job records
                            // older than 10 minutes, so the dictionary stays bounded when answers
                            // never arrive.
                            var timeSpan = new TimeSpan(0, 10, 0);
                            while(true)
                            {
                                try
                                {
                                    Thread.Sleep(timeSpan);
                                    lock(previousWaitingTaskLock)
                                    {
                                        // Keys are copied with ToList before any removal, because
                                        // removing entries while enumerating a Dictionary would
                                        // throw.
                                        foreach (var key in previousWaitingTask.Where(x => { return x.Value < DateTime.Now.AddMinutes(-10); }).Select(x => { return x.Key; }).ToList())
                                        {
                                            if (previousWaitingTask.ContainsKey(key))
                                                previousWaitingTask.Remove(key);
                                        }
                                    }
                                }
                                catch(Exception ex)
                                {
                                    // Errors are logged inside the loop so that one failed pass
                                    // does not end the cleanup task.
                                    GlobalGalviren.HandleException(ex);
                                }
                            }
                        });
                        GlobalGalviren.RunTask(action);

                    }

                }
            }
        }

        #endregion

        #region Properties

        public OutputDevice OutputDevice
        {
            get { return this.outputDevice; }
            set { this.outputDevice = value; }
        }

        public POSServerDevice Driver { get; set; }

        public bool IsOpen
        {
            get
            {
                // The hub context is looked up through GlobalHost on each access rather than
                // cached.
                return PomHubContext != null;
            }
        }

        private static IHubContext PomHubContext
        {
            get
            {
                var hubContext = GlobalHost.ConnectionManager.GetHubContext<PomHub>();
                return hubContext;
            }
        }
        public bool IsServerConnected { get; set; }

        public string ServerInstance { get; set; }

        public int WaitingTimeoutForAnswer
        {
            get
            {
                // Example: 0 or 25000 becomes 40000, while 35000 is kept; the corrected value is
                // written back to the field.
                if(waitingTimeoutForAnswer < 30000){ // min
                    waitingTimeoutForAnswer = 40 * 1000;
                }
                return waitingTimeoutForAnswer;
            }
            set
            {
                waitingTimeoutForAnswer = value;
            }
        }

        #endregion

        #region Public Methods

        public void Dispose()
        {
        }

        public void Close()
        {
        }

        /// <summary>
        /// Returns the server's answers for the task, or one locally built answer for
        /// fire-and-forget display commands.
        /// </summary>
        public POSServerAnswer[] SendXml(XmlTask xmlTask)
        {
            var job = new GalvirenJob { CommandName = "SendXml", XmlTask = xmlTask };
            POSServerAnswer[] result = null;
            try
            {
                var waitForAnswer = true;
                // Only async tasks carrying one of the five display commands skip the wait; any
                // other async command still blocks like a synchronous one.
                if (xmlTask.IsAsync)
                {
                    if (xmlTask.Command != null)
                        switch (xmlTask.Command.Value)
                        {
                            case Command.DisplayShowText:
                            case Command.DisplayClear:
                            case Command.DisplayRunDemo:
                            case Command.DisplayTotal:
                            case Command.DisplaySaleItem:
                                waitForAnswer = false;
                                // This synthetic answer reports the device as ready without any
                                // reply from the other side.
                                result = new[]
                                             {
                                                 new POSServerAnswer
                                                     {
                                                         Command = xmlTask.Command.Value,
                                                         DeviceIsReady = true,
                                                         EventType = System.Diagnostics.TraceEventType.Information,
                                                         ServerIsOn =  true,
                                                         Time = DateTime.Now,
                                                         Version = GlobalGalviren.GalvirenVersion
                                                     }
                                             };
                                break;
                        }
                }

                // When waitForAnswer is false, SendJob returns null, so job2 is read only in the
                // waiting case.
                var job2 = this.SendJob(job,waitForAnswer );
                if(waitForAnswer)
                    result = job2.ServerAnswer;
            }
            catch (TimeoutException ex)
            {
                // The task GUID is added to the message so that a timeout can be matched with the
                // sent job in logs.
                var mex = new MessageException(Resources.MSS_TaskTimeoutException, ex, "Task: " + job.TaskGuid);
                GlobalGalviren.RefreshFunction(false);
                this.ThrowEx(mex);
            }
            return result;
        }

        /// <summary>
        /// Refuses to send when IsServerConnected is false; otherwise it sends a TestServer job,
        /// waits for it and returns the ServerState from the reply.
        /// </summary>
        public ServerState TestServer(XmlTask xmlTask)
        {
            if (!IsServerConnected)
            {
                this.ThrowEx(new MessageException(Resources.MSS_ServerNotConnected, new TimeoutException()));
            }
            try
            {
                var job = new GalvirenJob { CommandName = "TestServer", XmlTask = xmlTask };
                var job2 = this.SendJob(job, true);
                return job2.ServerState;
            }
            catch (TimeoutException ex)
            {
                var mex = new MessageException(Resources.MSS_TaskTimeoutException, ex);
                GlobalGalviren.RefreshFunction(false);
                this.ThrowEx(mex);
            }
            // ThrowEx always ends by throwing, so control does not come here after either ThrowEx
            // call.
            return null;
        }

        #endregion

        /// <summary>
        /// Sends the job to this client's group and, when asked to wait, blocks the calling thread
        /// until an answer arrives or the deadline passes. Throws TimeoutException when no answer
        /// comes, InternalException when one is set, or a MessageException when the answer carries
        /// an error.
        /// </summary>
        private GalvirenJob SendJob(GalvirenJob job, bool waitForAnswer)
        {
            
            WaitingTask task = null;
            if (waitForAnswer)
            {
                task = new WaitingTask { Job = job, Ars = new AutoResetEvent(false) };
                // The waiter polls instead of waiting once, because PomHub_ReceiveStatusEvent can
                // push LastUpdateJobState later while the wait is running.
                task.Task = new Task(() => {
                    
                    task.LastUpdateJobState = DateTime.Now.AddMilliseconds(this.WaitingTimeoutForAnswer);
                    // The deadline is set when the task starts, which is after the packet is sent,
                    // so the full timeout counts from there.
                    while (DateTime.Now <= task.LastUpdateJobState)
                    {
                        if (task.Answered )
                        {
                            break;
                        }
                        // Wakes at least once per second to re-read the deadline, and at once when
                        // an answer handler calls Set.
                        task.Ars.WaitOne(1000);
                    }
                    
                });

                // The job is registered before the packet leaves, so an answer that arrives at
                // once finds a waiter. The lock order, waitingTasksLock then
                // previousWaitingTaskLock, matches PomHub_ReceiveAnswerEvent.
                lock (waitingTasksLock)
                {
                    waitingTasks.Add(job.TaskGuid, task);
                    lock(previousWaitingTaskLock)
                        previousWaitingTask.Add(job.TaskGuid, DateTime.Now);
                }
            }

            
            

            if (GlobalGalviren.IsDebugMSS)
            {
                GlobalGalviren.HandleMessage(System.Diagnostics.TraceEventType.Information, "Send " + job.TaskGuid);
            }

            // The packet goes to this client's own group and carries the serialized job under the
            // "job" key.
            var p = NewPacket();
            p.CommandText = "job";
            p.Data.Add("job", job.SerializeToBase64());

            var mes = p.Serialize();
            
            PomHubContext.Clients.Group(clientKey).Packet(mes);

            if (waitForAnswer)
            {
                // Start followed by Wait runs the polling loop on a pool thread while the caller
                // stays blocked until it ends.
                task.Task.Start();
                task.Task.Wait();
                
                
                // The answer handler usually removes the entry already; this removal covers
                // timeouts, so waitingTasks does not keep dead entries.
                lock (waitingTasksLock)
                {
                    if (waitingTasks.ContainsKey(job.TaskGuid))
                    {
                        waitingTasks.Remove(job.TaskGuid);
                    }
                }

                // Answered is set only by PomHub_ReceiveAnswerEvent, so false here means the
                // deadline passed with no answer.
                if (!task.Answered)
                {
                    if (task.InternalException != null)
                    {
                        throw task.InternalException;
                    }
                    throw new TimeoutException(string.Format(Resources.MSS_ConnectionFailedForTimeout, this.WaitingTimeoutForAnswer));
                }

                // An answer can arrive and still carry an error; it is logged together with the
                // job and the answer, then raised as a MessageException.
                if (task.Exception != null)
                {
                    GlobalGalviren.HandleMessage(task.Exception.EventType, task.Exception.Message, false,false, new object[] {task.Job, task.Exception, task.Answer});
                    throw new MessageException(task.Exception.Message, task.Exception.EventType);
                }

                return task.Answer;

            }

            return null;
        }

        /// <summary>
        /// Maps each sent task GUID to its send time and is shared through ClientStorage across
        /// clients. Entries leave the map when an answer or status for the GUID arrives after its
        /// waiter is gone, when an answer reaches a waiting task, or when they are over 10 minutes
        /// old.
        /// </summary>
        private static Dictionary<string, DateTime> previousWaitingTask
        {
            get
            {
                return ClientStorage.GetItem("previousWaitingTask", () => { return new Dictionary<string, DateTime>(); });
                
            }
        }

        /// <summary>
        /// Lock for previousWaitingTask, shared the same way as the dictionary.
        /// </summary>
        private static object previousWaitingTaskLock
        {
            get
            {
                return ClientStorage.GetItem("PomClient.previousWaitingTaskLock", () => { return new object(); });
                
            }
        }

        /// <summary>
        /// Lock and map of jobs still being waited on, keyed by TaskGuid; unlike
        /// previousWaitingTask they belong to this instance only.
        /// </summary>
        private object waitingTasksLock = new object();
        private Dictionary<string, WaitingTask> waitingTasks = new Dictionary<string, WaitingTask>();

        public void PomHub_ReconnectAllClients(int milisecondToReconnect)
        {
            // Addresses the configured server group and runs synchronously on the calling thread.
            PomHub_ReconnectAllClientsSync(milisecondToReconnect, GlobalGalviren.Config.ServerClientKey, this.clientKey);
        }

        /// <summary>
        /// Runs the send on a background task and returns that task; the clientKey default "all"
        /// becomes the packet's source key.
        /// </summary>
        public static Task PomHub_ReconnectAllClients(int milisecondToReconnect, string group, string clientKey = "all")
        {
            return GlobalGalviren.RunTask(() => {
                PomHub_ReconnectAllClientsSync(milisecondToReconnect, group, clientKey);
            });
            
        }

        /// <summary>
        /// Sends a "reconnect" command that carries the delay in milliseconds as text. A null group
        /// broadcasts to every connected client instead of a single group.
        /// </summary>
        internal static void PomHub_ReconnectAllClientsSync(int milisecondToReconnect, string group, string clientKey = "all")
        {
            var p = NewPacket("all", clientKey);

            p.CommandText = "reconnect";
            p.Data.Add("time-reconnect", milisecondToReconnect.ToString());
            if (group == null)
            {
                PomHubContext.Clients.All.Packet(p.Serialize());
            }
            else
            {
                PomHubContext.Clients.Group(group).Packet(p.Serialize());
            }
        }
        string clientKey = "";
        /// <summary>
        /// Handles a progress status for a job. A GUID that is still being waited on pushes that
        /// waiter's deadline a full timeout further, so long-running jobs do not time out while
        /// status keeps arriving.
        /// </summary>
        public void PomHub_ReceiveStatusEvent(Packet packet)
        {
            var data = packet.Data["job-status"];

            var job = GalvirenJob.DeserializeFromBase64(GlobalGalviren.ToStringOrDefault(data));

            WaitingTask task = null;

            // A packet whose job cannot be decoded uses the empty GUID, which normally matches no
            // waiter.
            var jobguid = job == null ? "" : job.TaskGuid;
            if (GlobalGalviren.IsDebugMSS)
            {
                GlobalGalviren.HandleMessage(System.Diagnostics.TraceEventType.Information, "Receive status " + jobguid);
            }

            lock (this.waitingTasksLock)
            {
                if (waitingTasks.ContainsKey(jobguid))
                {
                    task = waitingTasks[jobguid];
                    task.LastUpdateJobState = DateTime.Now.AddMilliseconds(this.WaitingTimeoutForAnswer);

                }
            }

            // With no waiter, a GUID still listed as sent means the status came after the waiter
            // had given up; the record is dropped.
            if (task == null) lock(previousWaitingTaskLock) {
                if (previousWaitingTask.ContainsKey(jobguid))
                {
                    if (GlobalGalviren.IsDebugMSS){
                        GlobalGalviren.HandleMessage(System.Diagnostics.TraceEventType.Warning, string.Format("Stav pre túto úlohu už nikto nečakal job:{0}, packet:{1}.", job.TaskGuid, packet.Guid), false, false, packet, job);
                    }
                    previousWaitingTask.Remove(jobguid);
                }
            }
        }


        /// <summary>
        /// Handles a job's final answer. The waiter is taken out of both maps under the locks, and
        /// then its result fields are filled in.
        /// </summary>
        public void PomHub_ReceiveAnswerEvent(Packet packet)
        {
            var data = packet.Data["answer"];

            var job = GalvirenJob.DeserializeFromBase64(GlobalGalviren.ToStringOrDefault(data));

            WaitingTask task = null;

            var jobguid = job == null ? "" : job.TaskGuid;
            if (GlobalGalviren.IsDebugMSS)
            {
                GlobalGalviren.HandleMessage(System.Diagnostics.TraceEventType.Information, "Receive " + jobguid);
            }

            lock (this.waitingTasksLock)
            {
                if (waitingTasks.ContainsKey(jobguid))
                {
                    task = waitingTasks[jobguid];
                    waitingTasks.Remove(jobguid);

                    lock (previousWaitingTaskLock)
                    {
                        if (previousWaitingTask.ContainsKey(jobguid))
                        {
                            previousWaitingTask.Remove(jobguid);
                        }
                    }
                }
            }
            // With no waiter but a sent record, the answer came after a timeout; it is logged in
            // debug mode and discarded.
            if (task == null) lock(previousWaitingTaskLock) {
                if (previousWaitingTask.ContainsKey(jobguid))
                {
                    if (GlobalGalviren.IsDebugMSS){
                        GlobalGalviren.HandleMessage(System.Diagnostics.TraceEventType.Warning, string.Format("Na odpoveď pre úlohu už nikto nečakal job:{0}, packet:{1}.", job.TaskGuid, packet.Guid), false, false, packet, job);
                    }
                    previousWaitingTask.Remove(jobguid);
                }
            }
            if (task == null)
            {
                return;
            }


            // Answer and AnswerPacket are set before Answered, so the waiting thread, once it sees
            // Answered, reads a complete answer.
            task.Answer = job;
            task.AnswerPacket = packet;
            task.Answered = true;
            // Wakes the polling loop in SendJob at once instead of after its next one-second wait.
            task.Ars.Set();
        }

        /// <summary>
        /// Applies a server status broadcast to the driver's devices, but only when the packet is
        /// addressed to this client's key or to the configured access token. Failures are logged
        /// with the packet and not rethrown.
        /// </summary>
        public void SetDevicesSates(Packet packet)
        {
            try
            {
                if (!packet.DestinationGroups.Contains(this.clientKey) && !packet.DestinationGroups.Contains(GlobalGalviren.Config.PomAccessToken))
                {
                    GlobalGalviren.HandleMessage(System.Diagnostics.TraceEventType.Information, "Receive job not for client but for... ");
                    return;
                }
                // The status travels as a base64 GalvirenJob, and only its ServerState is used.
                var serverState = GalvirenJob.DeserializeFromBase64(packet.Data["status"].ToString()).ServerState;
                this.Driver.POSClient.SetDevicesSates(serverState);
                var deviceCodes = this.Driver.ServerDeviceCodes;
            }
            catch (Exception ex)
            {
                GlobalGalviren.HandleException(ex, false, new object[] {packet});
            }
        }

        /// <summary>
        /// State of one pending request, shared between the thread blocked in SendJob and the hub
        /// handlers that answer it.
        /// </summary>
        private class WaitingTask
        {
            public GalvirenJob Job { get; set; }
            public Task Task { get; set; }

            public bool Answered { get; set; }

            /// <summary>
            /// Deadline for the wait; status events move it forward.
            /// </summary>
            public DateTime LastUpdateJobState { get; set; }

            /// <summary>
            /// Signalled by the answer handler to end the one-second poll early.
            /// </summary>
            public AutoResetEvent Ars { get; set; }

            public GalvirenJob Answer { get; set; }
            public Packet AnswerPacket { get; set; }

            /// <summary>
            /// Error reported inside the answer; SendJob turns it into a MessageException.
            /// </summary>
            public GalvirenMirovikException Exception { get; set; }

            /// <summary>
            /// Failure used in place of the timeout exception when the job ends unanswered.
            /// </summary>
            public Exception InternalException { get; set; }
        }

        #region Methods

        /// <summary>
        /// Throws MessageException when config is null. Otherwise the private constructor also
        /// makes sure the shared cleanup loop is running.
        /// </summary>
        public static PomClient GetNewClient(bool openImmediate, POSClientConfig config, OutputDevice outputDevice, POSServerDevice driver)
        {
            if (config == null)
            {
                throw new MessageException(Resources.MSS_ConnectionSetupIssue);
            }
            // clientKey is set here and never changed afterwards; it is both the target group and
            // the source key of every packet this client sends.
            var client = new PomClient { OutputDevice = outputDevice, Driver = driver, WaitingTimeoutForAnswer = config.MirovikClientAnswerTimeoutMs, clientKey = config.ClientKey};
            client.Initialize();
            return client;
        }

        private void Initialize()
        {
        }

        /// <summary>
        /// Reports the exception to the output device and then always throws, so callers can treat
        /// a call as the end of their path.
        /// </summary>
        internal void ThrowEx(Exception ex)
        {
            if (ex != null)
            {

                // When the message contains the marker "|**| " twice, only the text between the
                // first two markers is kept; for example, "x|**| Paper out|**| y" becomes "Paper
                // out", with the original exception as the inner one.
                if (ex.Message.IndexOf("|**| ") >= 0)
                {
                    ex = new Exception(
                        ex.Message.Substring(
                            ex.Message.IndexOf("|**| ") + "|**| ".Length,
                            ex.Message.IndexOf("|**| ", ex.Message.IndexOf("|**| ") + "|**| ".Length) - ex.Message.IndexOf("|**| ") - "|**| ".Length),
                        ex);
                }
            }
            // A failure while reporting to the output device is ignored, so the caller still gets
            // the intended exception.
            try
            {
                this.OutputDevice.HandleException(ex, false);
            }
            catch (Exception)
            {
            }
            throw ex;
        }

        #endregion

        private Packet NewPacket()
        {
            return NewPacket(this.clientKey, this.clientKey);
        }
        /// <summary>
        /// Builds an empty packet with a new GUID, the current time and this app's version; the
        /// destination and the source key are trimmed before use.
        /// </summary>
        private static Packet NewPacket(string destinationGroup, string clientKey)
        {
            return new Packet
            {
                Guid = System.Guid.NewGuid().ToString(),
                DestinationGroups = new List<string> { GlobalGalviren.TrimOrDefault(destinationGroup) },
                Data = new Dictionary<string, object>(),
                StateValues = new Dictionary<string, object>(),
                CommandText = "",
                CreationTime = System.DateTime.Now,
                SourceClientKey = GlobalGalviren.TrimOrDefault(clientKey),
                ClientAppType = 11000,
                ClientVersion = GlobalGalviren.GalvirenVersion
            };
        }
    }
}
