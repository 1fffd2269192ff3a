using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace Galviren.Classes.ProcessingData
{
    /// <summary>
    /// Tasks that a listening server has accepted and not yet answered, in arrival order. While a
    /// task waits or runs, its JobStatusAction is called every StatusIntervalMs with isDone=false,
    /// so a waiting client can extend its deadline.
    /// </summary>
    [ComVisible(false)]
    public class JobQueue
    {
        public const int StatusIntervalMs = 10000;

        private readonly List<QueuedItem<XmlTask>> items = new List<QueuedItem<XmlTask>>();
        private readonly Timer statusTimer;

        public JobQueue()
        {
            statusTimer = new Timer(delegate { SendStatus(); }, null, StatusIntervalMs, StatusIntervalMs);
        }

        /// <summary>
        /// The task ServerManager.SendXml is running now; null between tasks.
        /// </summary>
        public QueuedItem<XmlTask> ActiveItem { get; internal set; }

        public IEnumerable<string> EnqueuedGuids
        {
            get { lock (items) return items.Select(x => x.Guid).ToList(); }
        }

        public void Enqueue(XmlTask xmlTask, string guid, Action<XmlTask, bool> jobStatus)
        {
            lock (items)
                items.Add(new QueuedItem<XmlTask>(xmlTask, guid) { Enqueued = DateTime.Now, JobStatusAction = jobStatus });
        }

        public void Dequeue(string guid)
        {
            lock (items)
            {
                QueuedItem<XmlTask> item = items.FirstOrDefault(x => x.Guid == guid);
                if (item == null)
                    return;
                item.Finished = item.Finished ?? DateTime.Now;
                items.Remove(item);
            }
        }

        internal QueuedItem<XmlTask> Find(string guid)
        {
            lock (items) return items.FirstOrDefault(x => x.Guid == guid);
        }

        private void SendStatus()
        {
            List<QueuedItem<XmlTask>> waiting;
            lock (items) waiting = items.Where(x => !x.Answered && x.JobStatusAction != null).ToList();
            foreach (QueuedItem<XmlTask> item in waiting)
            {
                try
                {
                    item.JobStatusAction(item.Item, false);
                }
                catch (Exception ex)
                {
                    GlobalGalviren.HandleException(ex, false);
                }
            }
        }
    }
}
