/*
 * Sends jobs to a POS server through a MessagingServerHub and, in most cases, blocks the caller
 * until the matching answer arrives or the wait is given up. SendXml and TestServer wrap the
 * request in a GalvirenJob and pass it to SendJob. SendJob registers a WaitingTask under the job's
 * TaskGuid, sends the job, then runs a polling loop that ends on an answer, a bad server state, a
 * missing queue entry or a timeout. Answers arrive through GalvirenHub_ReceiveAnswerEvent, which
 * GetNewClient hooks up through Initialize; it matches the TaskGuid, stores the result and wakes
 * the waiter. A static map of sent guids and their send times, held in ClientStorage, lets late
 * answers be recognised, and a background loop started by the first constructor prunes it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Timers;
using Galviren;
using Galviren.Core;
using Galviren.Classes.Device;
using Galviren.Classes.ProcessingData;
using Galviren.Classes.Device.ServerService;
using Microsoft.AspNet.SignalR.Client;
using System.Threading.Tasks;

namespace Galviren.Classes.Device.ServerService
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class MessagingClient : IPOSClientCommunicator
    {
        /// <summary>
        /// Lock for the one-time start of the pruning loop. It is fetched from ClientStorage under
        /// a fixed key, with the lambda supplying a new object as the initial value, so every
        /// instance locks the same object.
        /// </summary>
        private static Object InitPreviousWaitingTaskRemoverTaskLock
        {
            get
            {
                return ClientStorage.GetItem<Object>("MessagingClient.InitPreviousWaitingTaskRemoverTaskLock", () => { return new Object(); });
            }
        }

        /// <summary>
        /// Flag kept in ClientStorage: 0 means the pruning loop has not been started yet, and 1
        /// means a constructor has already started it.
        /// </summary>
        private static int InitPreviousWaitingTaskRemoverTask
        {
            get
            {
                return ClientStorage.GetItem<int>("InitPreviousWaitingTaskRemoverTask", () => { return 0; });
            }
            set
            {
                ClientStorage.SetItem<int>("InitPreviousWaitingTaskRemoverTask", value);
            }
        }

        /// <summary>
        /// Private; instances are created only through GetNewClient.
        /// </summary>
        private MessagingClient()
        {
            // Double-checked start. The outer test skips the lock once the loop is running, and
            // the inner test under the lock stops two constructors running at the same time from
            // both starting a loop.
            if (InitPreviousWaitingTaskRemoverTask == 0)
            {
                lock (InitPreviousWaitingTaskRemoverTaskLock)
                {
                    if (InitPreviousWaitingTaskRemoverTask == 0)
                    {
                        // The flag is set before the task is queued, so a constructor that enters
                        // the lock next sees 1 and skips.
                        InitPreviousWaitingTaskRemoverTask = 1;

                        GlobalGalviren.RunTask(() =>
                        {
                            TimeSpan intervalBetweenRemovings = new TimeSpan(0, 10, 0);
                            // Runs for the life of the process. Every 10 minutes it drops entries
                            // sent more than 10 minutes ago, so an unanswered entry can survive
                            // for close to 20 minutes.
                            while (true)
                            {
                                try
                                {
                                    Thread.Sleep(intervalBetweenRemovings);
                                    lock (previousWaitingTaskLock)
                                    {
                                        // ToList copies the matching keys first, because removing
                                        // from a Dictionary while enumerating it would throw
                                        // InvalidOperationException.
                                        foreach (string taskGuid in previousWaitingTask.Where(x => { return x.Value < DateTime.Now.AddMinutes(-10); }).Select(x => { return x.Key; }).ToList())
                                        {
                                            if (previousWaitingTask.ContainsKey(taskGuid))
                                            {
                                                previousWaitingTask.Remove(taskGuid);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // The exception is reported and the loop keeps going, so a
                                    // single failure does not stop later pruning.
                                    GlobalGalviren.HandleException(ex);
                                }
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// State shared between the thread blocked in SendJob and the answer handler, for one job
        /// that is waiting for a reply.
        /// </summary>
        private class WaitingTask
        {
            public GalvirenJob Job { get; set; }

            public Task Task { get; set; }

            /// <summary>
            /// Answered is set last by the handler, after Answer, AnswerPacket and Exception, and
            /// then Ars is signalled to cut short the waiting loop's one-second sleep.
            /// </summary>
            public bool Answered { get; set; }
            public AutoResetEvent Ars { get; set; }

            public GalvirenJob Answer { get; set; }

            public Packet AnswerPacket { get; set; }

            public GalvirenMirovikException Exception { get; set; }

            /// <summary>
            /// Set by the waiting loop itself, not by an answer, when the server's queue no longer
            /// lists the job; SendJob rethrows it.
            /// </summary>
            public Exception InternalException { get; set; }
        }

        /// <summary>
        /// Guards waitingTasks. Wherever both locks are held, this one is taken before
        /// previousWaitingTaskLock, in SendJob and in the answer handler alike.
        /// </summary>
        private object waitingTasksLock = new object();
        private Dictionary<string, WaitingTask> waitingTasks = new Dictionary<string, WaitingTask>();

        private OutputDevice outputDevice;
        public OutputDevice OutputDevice
        {
            get { return outputDevice; }
            set
            {
                outputDevice = value;
            }
        }

        public POSServerDevice Driver { get; set; }

        /// <summary>
        /// True only when a hub exists and it reports that it is listening.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return (MessagingHub != null && MessagingHub.IsLisening);
            }
        }

        public MessagingServerHub MessagingHub { get; set; }

        private int waitingTimeoutForAnswer = 0;
        public int WaitingTimeoutForAnswer
        {
            get
            {
                // Any value below 30000 ms, including the default 0, is replaced by 40000 and
                // stored back. For example, a configured 20000 reads as 40000, while 35000 stays
                // 35000.
                if (this.waitingTimeoutForAnswer < 30000)
                {
                    this.waitingTimeoutForAnswer = 40000;
                }
                return this.waitingTimeoutForAnswer;
            }
            set { this.waitingTimeoutForAnswer = value; }
        }

        public void Dispose()
        {
            MessagingHub.Dispose();
        }

        public void Close()
        {
        }

        /// <summary>
        /// Returns the server's answers, or for async display commands a locally built answer. A
        /// timeout is reported through ThrowEx, and other exceptions from SendJob pass through
        /// unchanged.
        /// </summary>
        public POSServerAnswer[] SendXml(XmlTask xmlTask)
        {
            GalvirenJob job = new GalvirenJob() { CommandName = "SendXml", XmlTask = xmlTask };
            POSServerAnswer[] answer = null;
            try
            {
                bool waitForAnswer = true;
                // Only async tasks whose command is one of the five display commands skip the
                // wait. Async tasks with any other command, or with no command, still block for
                // the answer.
                if (xmlTask.IsAsync)
                {
                    if (xmlTask.Command.HasValue)
                    {
                        var command = xmlTask.Command.Value;

                        switch (command)
                        {
                            case Command.DisplayClear:
                            case Command.DisplayRunDemo:
                            case Command.DisplaySaleItem:
                            case Command.DisplayShowText:
                            case Command.DisplayTotal:
                                waitForAnswer = false;

                                // Synthetic answer that reports success at once, because the
                                // server's reply to these display commands is not awaited.
                                answer = new POSServerAnswer[] {
                                        new POSServerAnswer() {
                                            Command = command,
                                            DeviceIsReady = true,
                                            EventType = System.Diagnostics.TraceEventType.Information,
                                            ServerIsOn = true,
                                            Time = DateTime.Now,
                                            Version = GlobalGalviren.GalvirenVersion
                                        }
                                    };
                                break;
                        }
                    }
                }

                // The job is sent in both cases. When not waiting, SendJob returns null, which is
                // why job2 is read only when waitForAnswer is true.
                var job2 = SendJob(job, waitForAnswer);

                if (waitForAnswer)
                {
                    answer = job2.ServerAnswer;
                }
            }
            catch (TimeoutException ex)
            {
                // Includes the TaskGuid, which GalvirenJob filled in, so the timed-out task can be
                // traced in the logs.
                var mex = new MessageException(global::Galviren.Properties.Resources.MSS_TaskTimeoutException, ex, "Task: " + job.TaskGuid);
                GlobalGalviren.RefreshFunction(false);
                ThrowEx(mex);
            }

            return answer;
        }

        /// <summary>
        /// Always waits for the answer and returns its ServerState.
        /// </summary>
        public ServerState TestServer(XmlTask xmlTask)
        {
            try
            {
                GalvirenJob job = new GalvirenJob() { CommandName = "TestServer", XmlTask = xmlTask };
                var answer = SendJob(job, true);
                return answer.ServerState;
            }
            catch (TimeoutException ex)
            {
                var mex = new MessageException(global::Galviren.Properties.Resources.MSS_TaskTimeoutException, ex);
                GlobalGalviren.RefreshFunction(false);
                ThrowEx(mex);
                // Not reached, because ThrowEx always ends in a throw. It is there only so that
                // every path returns a value.
                return null;
            }
        }

        /// <summary>
        /// Returns the answer job, or null when waitForAnswer is false. When waiting, the exception
        /// thrown depends on why the wait ended: no answer, an error carried in the answer, or a
        /// server state.
        /// </summary>
        private GalvirenJob SendJob(GalvirenJob job, bool waitForAnswer)
        {
            WaitingTask wt = null;

            if (waitForAnswer)
            {
                // The AutoResetEvent starts unsignalled, and the answer handler sets it.
                wt = new WaitingTask() { Job = job, Ars = new AutoResetEvent(false) };
                // Built here but not started until after the job is sent, so the registration
                // below comes before the send.
                wt.Task = new Task(new Action(() =>
                {
                    // Seconds between activity prompts to the hub. The debug parameter can change
                    // it, and the default is 10.
                    var checkInterval = GlobalGalviren.DebugModeParams.GetValueInt("MSSEnqueuedJobsCheckInterval", 10).Value;
                    var nextActiveCheck = DateTime.Now.AddSeconds(checkInterval);
                    var startCheck = DateTime.Now;
                    var lastPOSServerStateCheck = DateTime.Now;
                    // The deadline is measured from lastPOSServerStateCheck, not from the start.
                    // Each fresh server report that still lists the job moves it forward. With a
                    // 40000 ms timeout, a report at 12:00:30 that lists the guid pushes the
                    // deadline to 12:01:10.
                    while (DateTime.Now <= lastPOSServerStateCheck.AddMilliseconds(this.WaitingTimeoutForAnswer))
                    {
                        if (wt.Answered) break;
                        if (this.MessagingHub.MMSServerStateData != null)
                        {
                            // Any known state other than Online ends the wait. After the loop,
                            // SendJob turns that state into a specific MessageException.
                            if (this.MessagingHub.POSServerState != ClientState.Online && this.MessagingHub.POSServerState != ClientState.NotSet)
                            {
                                if (GlobalGalviren.IsDebugParams("MSSWaitingLogs"))
                                {
                                    GlobalGalviren.HandleMessage(System.Diagnostics.TraceEventType.Information, String.Format("Waiting for answer stopped, server state {0} at {1}", this.MessagingHub.POSServerState, this.MessagingHub.ClientStateUpdateTime));
                                }
                                break;
                            }
                            else
                            {
                                // Only a report newer than the last accepted one is examined, so
                                // the same report is never counted twice.
                                if (this.MessagingHub.POSServerStateValues.ContainsKey("EnqueuedJobs") && this.MessagingHub.ClientStateUpdateTime > lastPOSServerStateCheck)
                                {
                                    object od = null;
                                    this.MessagingHub.POSServerStateValues.TryGetValue("EnqueuedJobs", out od);
                                    // Case-insensitive substring search for the guid in the text
                                    // form of the server's queue list.
                                    if ((od ?? "").ToString().ToLower().Contains(job.TaskGuid.ToLower()))
                                    {
                                        // The job is still queued on the server, so the deadline
                                        // is extended to this report's time.
                                        lastPOSServerStateCheck = this.MessagingHub.ClientStateUpdateTime;
                                        GlobalGalviren.HandleMessage(System.Diagnostics.TraceEventType.Information, String.Format(global::Galviren.Properties.Resources.MSS_TaskInQueue, job.TaskGuid));
                                    }
                                    else if (DateTime.Now > startCheck.AddSeconds(checkInterval + 5))
                                    {
                                        // Reached when a fresh report leaves the job out. With the
                                        // default interval of 10 this happens only after 15
                                        // seconds from the start of the wait, which gives the
                                        // server time to queue the job first.
                                        if (GlobalGalviren.IsDebugParams("MSSWaitingLogs"))
                                        {
                                            GlobalGalviren.HandleMessage(System.Diagnostics.TraceEventType.Information, String.Format("Waiting for answer stopped, missing task, state: {0} at {1}, jobs: {2}", this.MessagingHub.POSServerState, this.MessagingHub.ClientStateUpdateTime, (od ?? "").ToString()));
                                        }
                                        wt.InternalException = new TimeoutException(string.Format(global::Galviren.Properties.Resources.MSS_MissingTasks, job.TaskGuid, od ?? ""));
                                        break;
                                    }
                                }
                                else if (GlobalGalviren.IsDebugParams("MSSWaitingLogs"))
                                {
                                    object od = null;
                                    this.MessagingHub.POSServerStateValues.TryGetValue("EnqueuedJobs", out od);
                                    GlobalGalviren.HandleMessage(System.Diagnostics.TraceEventType.Information, String.Format("Waiting for answer, none new state, previous state: {0} at {1}, jobs: {2}", this.MessagingHub.POSServerState, this.MessagingHub.ClientStateUpdateTime, (od ?? "").ToString()));
                                }
                            }
                        }
                        else if (GlobalGalviren.IsDebugParams("MSSWaitingLogs"))
                        {
                            GlobalGalviren.HandleMessage(System.Diagnostics.TraceEventType.Information, "Waiting for answer, none MMS data.");
                        }
                        // Sleeps up to one second, but the answer handler's Set wakes it at once.
                        // The loop then sees Answered and exits.
                        wt.Ars.WaitOne(1000);
                        if (DateTime.Now >= nextActiveCheck)
                        {
                            // Every checkInterval seconds the hub is asked to check the client's
                            // activity, to prompt a fresh server state report.
                            this.MessagingHub.InvokeControlClientActivity();
                            nextActiveCheck = DateTime.Now.AddSeconds(checkInterval);
                            if (GlobalGalviren.IsDebugParams("MSSWaitingLogs"))
                            {
                                GlobalGalviren.HandleMessage(System.Diagnostics.TraceEventType.Information, String.Format("Waiting for answer, start activity check, previous state: {0} at {1}", this.MessagingHub.POSServerState, this.MessagingHub.ClientStateUpdateTime));
                            }
                        }
                    }
                }));

                // Registered before MessagingHub.SendJob, so an answer that comes back at once
                // still finds its WaitingTask. A duplicate TaskGuid makes Dictionary.Add throw
                // here, before anything is sent.
                lock (waitingTasksLock)
                {
                    waitingTasks.Add(job.TaskGuid, wt);
                    lock (previousWaitingTaskLock)
                    {
                        previousWaitingTask.Add(job.TaskGuid, DateTime.Now);
                    }
                }
            }

            if (GlobalGalviren.IsDebugMSS)
            {
                GlobalGalviren.HandleMessage(System.Diagnostics.TraceEventType.Information, "Send " + job.TaskGuid);
            }

            MessagingHub.SendJob(job);

            if (waitForAnswer)
            {
                // Start then Wait runs the polling loop on the pool and blocks the caller until it
                // finishes.
                wt.Task.Start();
                wt.Task.Wait();

                // Cleanup for the cases where the handler never removed the entry, such as a
                // timeout. The previousWaitingTask entry stays behind so a late answer can be
                // recognised.
                lock (waitingTasksLock)
                {
                    if (waitingTasks.ContainsKey(job.TaskGuid))
                    {
                        waitingTasks.Remove(job.TaskGuid);
                    }
                }

                // The checks below run in a fixed order. A missing-task error comes first, then no
                // state data at all, then each bad server state, and a plain timeout is the
                // fallback.
                if (!wt.Answered)
                {
                    if (wt.InternalException != null)
                    {
                        throw wt.InternalException;
                    }
                    if (MessagingHub.MMSServerStateData == null)
                    {
                        throw new MessageException(global::Galviren.Properties.Resources.MSS_ConnectionFailed, TraceEventType.Warning);
                    }
                    if (MessagingHub.POSServerState == ClientState.Offline)
                    {
                        throw new MessageException(global::Galviren.Properties.Resources.MSS_ConnectionRefused, TraceEventType.Warning);
                    }
                    if (MessagingHub.POSServerState == ClientState.Block)
                    {
                        throw new MessageException(global::Galviren.Properties.Resources.MSS_ConnectionBlocked, TraceEventType.Warning);
                    }
                    if (MessagingHub.POSServerState == ClientState.Deaktive)
                    {
                        throw new MessageException(global::Galviren.Properties.Resources.MSS_ConnectionFailedClientInactive, TraceEventType.Warning);
                    }
                    if (MessagingHub.POSServerState == ClientState.NotFound)
                    {
                        throw new MessageException(global::Galviren.Properties.Resources.MSS_ConnectionFailedClientNotRegistered, TraceEventType.Warning);
                    }
                    throw new TimeoutException(String.Format(global::Galviren.Properties.Resources.MSS_ConnectionFailedForTimeout, this.WaitingTimeoutForAnswer));
                }

                // The server answered with an error. It is logged together with the job and the
                // answer, then raised as a MessageException with the same event type.
                if (wt.Exception != null)
                {
                    GlobalGalviren.HandleMessage(wt.Exception.EventType, wt.Exception.Message, false, false, wt.Job, wt.Exception, wt.Answer);
                    throw new MessageException(wt.Exception.Message, wt.Exception.EventType);
                }
                else
                {
                    return wt.Answer;
                }
            }
            return null;
        }

        /// <summary>
        /// Lock for previousWaitingTask, shared through ClientStorage like the map itself.
        /// </summary>
        private static Object previousWaitingTaskLock
        {
            get
            {
                return ClientStorage.GetItem<Object>("MessagingClient.previousWaitingTaskLock", () => { return new Object(); });
            }
        }
        /// <summary>
        /// Map of TaskGuid to send time for jobs that were waited on. It outlives each WaitingTask
        /// so that answers arriving after the wait ended can be told apart from unknown ones.
        /// </summary>
        private static Dictionary<string, DateTime> previousWaitingTask
        {
            get
            {
                return ClientStorage.GetItem<Dictionary<string, DateTime>>("previousWaitingTask", () => { return new Dictionary<string, DateTime>(); });
            }
        }

        /// <summary>
        /// Handler for the hub's answer event. It pairs an incoming answer with its waiting caller
        /// by TaskGuid.
        /// </summary>
        private void GalvirenHub_ReceiveAnswerEvent(Packet packet, GalvirenJob job, GalvirenMirovikException ex)
        {
            WaitingTask wt = null;
            // The guid comes from the job if there is one, otherwise from the exception. With
            // neither, the empty string matches no waiting entry.
            string taskGuid = job != null ? job.TaskGuid : (ex != null ? ex.TaskGuid : "");
            if (GlobalGalviren.IsDebugMSS)
            {
                GlobalGalviren.HandleMessage(System.Diagnostics.TraceEventType.Information, "Receive " + taskGuid);
            }

            // The entry is removed while the lock is held, so a second answer with the same guid
            // finds nothing and is treated as late.
            lock (waitingTasksLock)
            {
                if (waitingTasks.ContainsKey(taskGuid))
                {
                    wt = waitingTasks[taskGuid];
                    waitingTasks.Remove(taskGuid);
                    lock (previousWaitingTaskLock)
                    {
                        if (previousWaitingTask.ContainsKey(taskGuid))
                        {
                            previousWaitingTask.Remove(taskGuid);
                        }
                    }
                }
            }

            // No one is waiting. If the guid was sent earlier, the answer is late: it is logged in
            // debug mode and its record dropped. Otherwise it is ignored without any log.
            if (wt == null)
            {
                lock (previousWaitingTaskLock)
                {
                    if (previousWaitingTask.ContainsKey(taskGuid))
                    {
                        if (GlobalGalviren.IsDebugMSS)
                        {
                            GlobalGalviren.HandleMessage(System.Diagnostics.TraceEventType.Warning, String.Format("Na odpoveď pre úlohu už nikto nečakal job:{0}, packet:{1}.", taskGuid, packet != null ? packet.Guid : null), false, false, packet, job, ex);
                        }

                        previousWaitingTask.Remove(taskGuid);
                    }
                }
                return;
            }

            // Fields are filled before Answered and Set, so the waiter never sees Answered as true
            // with empty results.
            wt.Answer = job;

            wt.AnswerPacket = packet;
            wt.Exception = ex;
            wt.Answered = true;
            wt.Ars.Set();
        }

        /// <summary>
        /// Builds a ready client from config. A null config is rejected, and the hub is created
        /// with the client key and initialised before the answer handler is attached.
        /// </summary>
        public static MessagingClient GetNewClient(bool openImmediate, POSClientConfig config, OutputDevice outputDevice, POSServerDevice driver)
        {
            if (config == null)
            {
                throw new MessageException(global::Galviren.Properties.Resources.MSS_ConnectionSetupIssue);
            }
            // The timeout setter stores the raw config value, and the getter later raises anything
            // below 30000 to 40000.
            MessagingClient client = new MessagingClient()
            {
                OutputDevice = outputDevice,
                Driver = driver,
                WaitingTimeoutForAnswer = config.MirovikClientAnswerTimeoutMs,
                MessagingHub = new MessagingServerHub(config.ClientKey)
            };

            client.MessagingHub.Initialize(false, config.MirovikDestinationGroup, config.MirovikClientReconnectIntervalMs, config.MirovikServerUrl, config);

            // Attaches GalvirenHub_ReceiveAnswerEvent. Without it, answers are never matched and
            // every wait ends without an answer.
            client.Initialize();

            return client;
        }

        private void Initialize()
        {
            this.MessagingHub.ReceiveAnswerEvent += new MessagingServerHub.ReceiveAnswerEventHandler(GalvirenHub_ReceiveAnswerEvent);
        }

        /// <summary>
        /// Reports the exception to the OutputDevice and then always throws it, possibly rewrapped.
        /// </summary>
        internal void ThrowEx(Exception ex)
        {
            if (ex != null && ex.Message.IndexOf("|**| ") >= 0)
            {
                // Keeps only the text between the first two "|**| " markers, with the original as
                // inner exception. For example, "x|**| Paper out|**| y" becomes "Paper out".
                ex = new Exception(ex.Message.Substring(ex.Message.IndexOf("|**| ") + "|**| ".Length, ex.Message.IndexOf("|**| ", ex.Message.IndexOf("|**| ") + "|**| ".Length) - ex.Message.IndexOf("|**| ") - "|**| ".Length), ex);
            }
            try
            {
                // A failure while reporting is swallowed, so the exception below is still thrown.
                OutputDevice.HandleException(ex, false);
            }
            catch (Exception) { }
            throw ex;
        }
    }
}
