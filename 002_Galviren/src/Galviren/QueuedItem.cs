/*
 * Holds a queued work item with its guid, timestamps, answered flag and a status callback. The
 * constructor sets only Item and Guid, so Enqueued stays DateTime's default and Started and
 * Finished stay null until assigned.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using static Galviren.IEnumerableExtensions;
using static Galviren.DictionaryExtensions;

namespace Galviren
{
    [ComVisible(false)]
    public class QueuedItem<T>
    {
        public QueuedItem(T item, String guid)
        {
            Item = item;
            Guid = guid;
        }

        public T Item { get; set; }
        public String Guid { get; set; }
        public DateTime Enqueued { get; set; }
        public DateTime? Started { get; set; }
        public DateTime? Finished { get; set; }
        public bool Answered { get; set; }
        public Action<T,bool> JobStatusAction { get; set; }
    }


}
