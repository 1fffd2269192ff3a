using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace Galviren.Classes
{
    /// <summary>
    /// An exception whose message is meant for the user. EventType is its severity (Error unless
    /// given); EventTypeApp the severity reported to the calling application (EventType unless
    /// set). Extra data objects are kept in CustomData; when the message has placeholders they
    /// are also formatted into it.
    /// </summary>
    [Serializable]
    [ComVisible(false)]
    public class MessageException : Exception
    {
        private TraceEventType? eventTypeApp;

        public MessageException() : this("") { }

        public MessageException(string message) : this(message, TraceEventType.Error) { }

        public MessageException(string message, params object[] customData) : this(message, TraceEventType.Error, null, customData) { }

        public MessageException(string message, TraceEventType eventType) : this(message, eventType, (Exception)null) { }

        public MessageException(string message, TraceEventType eventType, bool logEvent) : this(message, eventType, (Exception)null)
        {
            LogEvent = logEvent;
        }

        public MessageException(string message, Exception inner) : this(message, TraceEventType.Error, inner) { }

        public MessageException(string message, TraceEventType eventType, params object[] customData) : this(message, eventType, null, customData) { }

        public MessageException(string message, TraceEventType eventType, Exception inner, params object[] customData)
            : base(Format(message, customData), inner)
        {
            EventType = eventType;
            CustomData = customData ?? new object[0];
        }

        protected MessageException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            EventType = (TraceEventType)info.GetInt32("EventType");
            LogEvent = info.GetBoolean("LogEvent");
            ShowBallon = info.GetBoolean("ShowBallon");
        }

        public TraceEventType EventType { get; set; }

        public TraceEventType EventTypeApp
        {
            get { return eventTypeApp ?? EventType; }
            set { eventTypeApp = value; }
        }

        /// <summary>
        /// Also written to the system event log.
        /// </summary>
        public bool LogEvent { get; set; }

        /// <summary>
        /// Also shown as a tray balloon.
        /// </summary>
        public bool ShowBallon { get; set; }

        [NonSerialized]
        private object[] customData;
        public object[] CustomData
        {
            get { return customData; }
            private set { customData = value; }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("EventType", (int)EventType);
            info.AddValue("LogEvent", LogEvent);
            info.AddValue("ShowBallon", ShowBallon);
        }

        private static string Format(string message, object[] data)
        {
            if (message == null || data == null || data.Length == 0 || message.IndexOf('{') < 0) return message;
            try { return string.Format(message, data); }
            catch (FormatException) { return message; }
        }
    }
}
