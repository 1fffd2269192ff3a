/*
 * Keeps an outgoing SignalR client connection (PomServerHub) open while the configuration enables
 * it, and reflects that connection in a ListeningServerState. StartLisening builds and starts the
 * hub and subscribes to its transport events. On Disconnected, a background task waits 10 seconds
 * and then retries while the beConnected flag is still set, and on Connected the device status is
 * pushed. StopLisening clears the flag, unsubscribes and disposes the hub.
 */
using System.Runtime.InteropServices;

namespace Galviren.Classes.Device.ServerService
{
    using System;

    using Microsoft.AspNet.SignalR.Client;

    using Galviren.Classes.ProcessingData;
    using Galviren.Properties;

    /// <summary>
    /// PomSrver
    /// </summary>
    [ComVisible(false)]
    public class PomServer : IListeningServer
    {
        #region Properties

        public PomServerHub MessagingHub { get; set; }

        #endregion

        /// <summary>
        /// Reading ServerState here creates the state object and hooks its change event, so the
        /// back-reference to this server is set on a fresh state.
        /// </summary>
        public PomServer()
        {
            this.ServerState.Server = this;
        }
        public void InvokePing()
        {
            if (this.MessagingHub == null)
            {
                return;
            }
            this.MessagingHub.InvokePing();
        }
        
        #region Public Methods
        /// <summary>
        /// Declared async void, so the caller cannot await it and nothing is rethrown. When the
        /// configuration is switched off, this call stops listening instead of starting.
        /// </summary>
        public async void StartLisening()
        {


            if (!GlobalGalviren.Config.PomServer)
            {
                try
                {
                    this.StopLisening();
                }
                catch (Exception)
                {
                }
                return;
            }


            // Does nothing while already listening; otherwise any earlier hub is disposed before a
            // new one is built.
            if (!this.IsLisening)
            {
                this.ServerState.SetStateStop();
                if (this.MessagingHub != null)
                {
                    this.Dispose();
                }

    
 


                try
                {
                    this.MessagingHub = new PomServerHub();
                    this.MessagingHub.Initialize(true, GlobalGalviren.Config.PomAccessToken, GlobalGalviren.Config.MirovikClientReconnectIntervalMs, GlobalGalviren.Config.PomServerUrl);
                }
                catch (Exception ex)
                {
                    GlobalGalviren.HandleException(ex);
                }
                

                // Handlers are attached before Start is awaited, so the first state changes are
                // already observed.
                if (this.MessagingHub.TransportProvider != null)
                {
                    // Marks the connection as wanted; the reconnect logic checks this flag.
                    beConnected = true;
                    this.MessagingHub.TransportProvider.StateChanged += this.TransportProvider_StateChanged;
                    this.MessagingHub.TransportProvider.ConnectionSlow += this.TransportProvider_ConnectionSlow;
                    this.MessagingHub.TransportProvider.Error += this.TransportProvider_Error;
                    this.ServerState.SetStateStart();

                    // Connection failures are logged with the target URL and are not rethrown, so
                    // the hub stays in place for the reconnect path.
                    try
                    {

                        await this.MessagingHub.TransportProvider.Start();
                    }
                    catch (HttpClientException ex3)
                    {
                        GlobalGalviren.HandleMessage(System.Diagnostics.TraceEventType.Error, string.Format(Resources.Pom_CantConnectToURL, this.MessagingHub?.TransportProvider?.Url));
                        GlobalGalviren.HandleException(ex3);
                        if (!ex3.Response.IsSuccessStatusCode)
                        {
                        }
                    
                        
                    }
                    catch (System.Net.Http.HttpRequestException ex2)
                    {
                        GlobalGalviren.HandleMessage(System.Diagnostics.TraceEventType.Error, string.Format(Resources.Pom_CantConnectToURL, this.MessagingHub?.TransportProvider?.Url));
                        GlobalGalviren.HandleException(ex2);
                        
                    }
                    catch (Exception ex)
                    {
                        GlobalGalviren.HandleMessage(System.Diagnostics.TraceEventType.Error, string.Format(Resources.Pom_CantConnectToURL, this.MessagingHub?.TransportProvider?.Url));
                        GlobalGalviren.HandleException(ex);
                        
                    }

                    
                    
                }
            }

        }


        void TransportProvider_Error(Exception ex)
        {
            GlobalGalviren.HandleException(ex);
        }

        void TransportProvider_ConnectionSlow()
        {
            GlobalGalviren.HandleMessage(System.Diagnostics.TraceEventType.Warning, Resources.Pom_SlowConnection);
        }

        /// <summary>
        /// Keeps calling Start while the transport reports Disconnected. Only a failure that is not
        /// an HTTP exception clears beConnected, which stops later Disconnected events from
        /// retrying.
        /// </summary>
        private async void TransportProvider_ReConnect()
        {
            try
            {


                while (this.MessagingHub?.TransportProvider?.State == ConnectionState.Disconnected)
                {
                    GlobalGalviren.HandleMessage(System.Diagnostics.TraceEventType.Warning, Resources.Pom_Reconnecting);
                    await this.MessagingHub.TransportProvider.Start();
                }

            }
            catch (HttpClientException ex)
            {
                GlobalGalviren.HandleMessage(System.Diagnostics.TraceEventType.Error, string.Format(Resources.Pom_CantConnectToURL, this.MessagingHub?.TransportProvider?.Url));
                GlobalGalviren.HandleException(ex);
                if (!ex.Response.IsSuccessStatusCode)
                {
                }
                    
                        
            }
            catch (System.Net.Http.HttpRequestException ex)
            {
                GlobalGalviren.HandleMessage(System.Diagnostics.TraceEventType.Error, string.Format(Resources.Pom_CantConnectToURL, this.MessagingHub?.TransportProvider?.Url));
                GlobalGalviren.HandleException(ex);
                        
            }
            catch (Exception ex)
            {
                GlobalGalviren.HandleMessage(System.Diagnostics.TraceEventType.Error, string.Format(Resources.Pom_CantConnectToURL, this.MessagingHub?.TransportProvider?.Url));
                GlobalGalviren.HandleException(ex);
                beConnected = false;
            }
        }
    
        private void TransportProvider_StateChanged(Microsoft.AspNet.SignalR.Client.StateChange e)
        {
            GlobalGalviren.HandleMessage(System.Diagnostics.TraceEventType.Information, string.Format(Resources.Pom_ConnectionStatusChanged, e.OldState, e.NewState));

            switch (e.NewState)
            {
                case ConnectionState.Connected:

                    // Device status is sent on a background task, so the event handler returns at
                    // once.
                    if (beConnected && IsLisening)
                    {
                        GlobalGalviren.RunTask(() =>
                        {
                            this.MessagingHub.SendDevicesStatus();
                        });
                    }
                    break;
                case ConnectionState.Disconnected:


                    // The retry waits 10 seconds and then re-reads beConnected, so a StopLisening
                    // within that window cancels it.
                    GlobalGalviren.RunTask(() => { 
                        System.Threading.Thread.Sleep(10000);
                        if (beConnected)
                        {
                            TransportProvider_ReConnect();
                        }
                    });
                    break;



                default:
                    break;
            }
        }

        /// <summary>
        /// True while a connection is wanted: set when a transport is started, cleared by
        /// StopLisening and by an unexpected reconnect failure.
        /// </summary>
        private bool beConnected;

        /// <summary>
        /// Clears the flag before anything else, so reconnect tasks already scheduled do nothing
        /// once they wake.
        /// </summary>
        public void StopLisening()
        {
            this.beConnected = false;
            if (this.MessagingHub == null)
            {
                return;
            }
            if (this.MessagingHub.TransportProvider != null)
            {
                this.MessagingHub.TransportProvider.StateChanged -= this.TransportProvider_StateChanged;
                this.MessagingHub.TransportProvider.ConnectionSlow -= this.TransportProvider_ConnectionSlow;
                this.MessagingHub.TransportProvider.Error -= this.TransportProvider_Error;
            }
            this.Dispose();
            this.ServerState.SetStateStop();
        }

        public bool IsLisening
        {
            get
            {
                return this.MessagingHub != null && this.MessagingHub.IsLisening;
            }
        }

        public bool IsActive
        {
            get
            {
                return GlobalGalviren.Config.PomServer;
            }
        }

        /// <summary>
        /// Disposes the hub but keeps the reference, so IsLisening then depends on the disposed
        /// hub's own flag.
        /// </summary>
        public void Dispose()
        {
            if (this.MessagingHub != null)
            {
                this.MessagingHub.Dispose();
            }
        }

        #endregion

        #region Methods
        #endregion

        private ListeningServerState serverState;

        /// <summary>
        /// Created lazily in the stopped state. Its ChangeState event is forwarded to
        /// GlobalGalviren.ServerStateChange, and a state assigned through the setter does not get
        /// that handler.
        /// </summary>
        public ListeningServerState ServerState
        {
            get
            {

                if (this.serverState == null)
                {
                    this.serverState = new ListeningServerState(Resources.MSS_ServerStopped, System.Diagnostics.TraceEventType.Error, false, serverType: ListeningServerType.PomServer);
                    this.serverState.ChangeState += serverState_ChangeState;
                }
                return this.serverState;
            }
            set
            {
                this.serverState = value;
            }
        }
        private static void serverState_ChangeState(OutputDevice sender, DeviceState4 state)
        {
            GlobalGalviren.ServerStateChange(sender, state);
        }
    }
}
