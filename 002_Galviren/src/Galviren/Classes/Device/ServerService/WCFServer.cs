/*
 * Adapts the shared WCF host to the IListeningServer interface. Start and stop calls go to the
 * static WCFServerHost, with starting gated by the POSServer configuration flag. A
 * ListeningServerState kept in ClientStorage records whether the server runs and forwards state
 * changes to the global handler.
 */
using System;
using System.Diagnostics;
using Galviren.Classes.ProcessingData;
using Galviren.Core;

namespace Galviren.Classes.Device.ServerService
{
    /// <summary>
    /// Класс содержит логику управления сервером WCF, который работает в 
    /// отдельном порту ОС и принимает запросы с клиента на сервер. 
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class WCFServer : IListeningServer
    {
        public WCFServer()
        {
            // Reading ServerState here creates and stores the state object on first use, then
            // links it back to this instance.
            ServerState.Server = this;
        }

        public void StartLisening()
        {
            // With the POSServer setting off, nothing starts and the state is left unchanged.
            if (GlobalGalviren.Config.POSServer)
            {
                WCFServerHost.Start();
                ServerState.SetStateStart();
            }
        }

        public void StopLisening()
        {
            if (IsLisening)
            {
                WCFServerHost.Stop();
            }
            // The state is marked stopped even when no host was listening.
            ServerState.SetStateStop();
        }

        //----------Properties

        public bool IsLisening
        { 
            get
            {
                return WCFServerHost.IsLisening;
            }
        }

        public bool IsActive
        {
            get { return GlobalGalviren.Config.POSServer; }
        }

        public ListeningServerState ServerState
        {
            get 
            {
                // The factory yields null, so a missing entry is detected below. The state is then
                // built once as stopped with error severity, subscribed to ChangeState, and stored
                // through the setter.
                var serverState = ClientStorage.GetItem("WCFServer.ServerState", () => (ListeningServerState) null);
                if (serverState == null)
                {
                    serverState = new ListeningServerState(Properties.Resources.MSS_ServerStopped, TraceEventType.Error, false, ListeningServerType.WcfServer);
                    serverState.ChangeState += serverState_ChangeState;
                    ServerState = serverState;
                }
                return serverState;
            }
            set
            {
                ClientStorage.SetItem("WCFServer.ServerState", value);
            }
        }

        private static void serverState_ChangeState(OutputDevice sender, DeviceState4 state)
        {
            GlobalGalviren.ServerStateChange(sender, state);
        }

        //---------- IDisposable

        public void Dispose()
        {
            // Tears down the shared host even if it was never started; DestroyService does nothing
            // when no host is stored.
            WCFServerHost.DestroyService();
        }        
    }
}
