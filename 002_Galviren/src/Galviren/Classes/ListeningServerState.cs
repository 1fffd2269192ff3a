/*
 * Holds the reported state of a listening server as a device state with no device type and the
 * single tag "server". A running flag, server type and server reference are kept alongside the
 * base state. Start and stop helpers set a resource message, a severity and the running flag in
 * one call. Change notifications are forwarded only for an attached, active server, and exceptions
 * are passed to the global handler with this state as their source.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Galviren.Classes.ProcessingData;
using Galviren.Properties;



namespace Galviren.Classes
{
    /// <summary>
    /// Statemessage for the servers
    /// </summary>
    [Serializable]
    [ComVisible(false)]
    public class ListeningServerState : DeviceState4
    {
        private bool serverIsRunning;
        public ListeningServerState(string message, TraceEventType type, bool serverIsRunning, ListeningServerType serverType)
            : base(DeviceType.None, new List<string> { "server" }, false, false, message, type)
        {
            ServerIsRunning = serverIsRunning;
            ServerType = serverType;
        }


       
        public bool ServerIsRunning
        {
            // Reads as true whenever GlobalGalviren.Embedded is set, whatever the stored flag
            // holds; the setter still stores the raw value.
            get { return serverIsRunning || GlobalGalviren.Embedded; }
            set { serverIsRunning = value; }
        }
        public ListeningServerType ServerType { get; set; }

        public IListeningServer Server { get; set; }


        public void SetState(string message, TraceEventType type, bool serverIsRunning)
        {
            // The flag is stored before the four-argument SetState runs, so it is already current
            // during that call.
            ServerIsRunning = serverIsRunning;
            SetState(message, type, false, false);
        }

        internal void SetStateStart()
        {
            SetState(Resources.ServerStarted, TraceEventType.Information,true);
        }

        internal void SetStateStop()
        {
            // A stop is reported with Error severity, not Information.
            SetState(Resources.ServerStopped, TraceEventType.Error,false);
        }
        public override void OnChangeState()
        {
            // Notifications are dropped while Server is null or inactive, so a state set before a
            // server is attached raises nothing here.
            if (Server == null || !Server.IsActive) return;
            base.OnChangeState();
        }
        public void HandleException(Exception ex, bool showMsg)
        {
            GlobalGalviren.HandleException(this, ex, showMsg);
        }

        public void HandleException(Exception ex, bool showMsg, string userMessage)
        {
            GlobalGalviren.HandleException(this, ex, showMsg, userMessage);
        }
    }
}
