/*
 * Runs the Mirovik messaging connection as an IListeningServer. StartLisening builds a
 * MessagingServerHub from GlobalGalviren.Config; when the hub's transport is an MSSClient, its
 * connection changes become ListeningServerState updates. The lazily built ServerState forwards
 * each change to GlobalGalviren.ServerStateChange. StopLisening unsubscribes, disposes the hub and
 * marks the state stopped. Dispose does not clear MessagingHub, so afterwards IsLisening depends
 * on the disposed hub's own flag.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Galviren.Classes.ProcessingData;
using System.ServiceModel;
using System.Security.Cryptography;
using System.Web.UI;
using System.Runtime.Remoting;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Transports;

namespace Galviren.Classes.Device.ServerService
{
    #region Server

    [ComVisible(false)]
    public class MessagingServer : IListeningServer
    {
        public MessagingServerHub MessagingHub
        {
            get;
            set;
        }

        private ListeningServerState serverState;

        #region Constructors

        public MessagingServer()
        {
            // Reading ServerState here creates the state object and hooks its change handler
            // before this server is attached to it.
            ServerState.Server = this;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Start server
        /// </summary>
        public void StartLisening()
        {
            // When the Mirovik server is turned off in config, any existing hub is stopped and
            // errors from stopping are swallowed. The state is then either left as it was or set
            // to stopped by StopLisening.
            if (!GlobalGalviren.Config.MirovikServer)
            {
                try 
	            {
                    StopLisening();
                }
	            catch (Exception)
	            {
	            }
                return;
            }

            if (!this.IsLisening)
            {
                // An existing hub that is no longer listening is disposed before a new one
                // replaces the reference.
                if(MessagingHub != null)
                {
                    Dispose();
                }

                MessagingHub = new MessagingServerHub(GlobalGalviren.Config.ServerClientKey);
                MessagingHub.Initialize(true, GlobalGalviren.Config.MirovikDestinationGroup, GlobalGalviren.Config.MirovikClientReconnectIntervalMs, GlobalGalviren.Config.MirovikServerUrl);
                if (MessagingHub.TransportProvider is MSSClient)
                {
                    (MessagingHub.TransportProvider as MSSClient).ConnectionStateChanged += MessagingServer_ConnectionStateChanged;
                }
            }
            // This runs even when the server is already listening, so a repeated call only
            // refreshes the started state.
            ServerState.SetStateStart();
        }

        private void MessagingServer_ConnectionStateChanged(object sender, MSSClient.ConnectionStateChangedEventArgs e)
        {
            GlobalGalviren.HandleMessage(TraceEventType.Information, string.Format("lorviTo Cloud: {0} -> {1}", e.OldState, e.NewState), false);
            // Every transition is logged first. States outside these four cases are only logged
            // and leave ServerState unchanged.
            switch (e.NewState)
            {
                case MSSClient.ConnectionStateType.Disconnected:
                    ServerState.SetStateStop();
                    break;
                case MSSClient.ConnectionStateType.Connecting:
                    ServerState.SetState(Properties.Resources.MSS_Connecting, TraceEventType.Information, true);
                    break;
                case MSSClient.ConnectionStateType.Connected:
                    ServerState.SetStateStart();
                    break;
                case MSSClient.ConnectionStateType.Reconnecting:
                    ServerState.SetState(Properties.Resources.MSS_Reconnecting, TraceEventType.Warning, true);
                    break;
            }
        }

        /// <summary>
        /// Stop server
        /// </summary>
        public void StopLisening()
        {
            if(MessagingHub == null)
            {
                return;
            }
            // Unsubscribing before Dispose stops transitions raised by the closing hub from
            // changing ServerState. The state is then set to stopped explicitly.
            if (MessagingHub.TransportProvider is MSSClient)
            {
                (MessagingHub.TransportProvider as MSSClient).ConnectionStateChanged -= MessagingServer_ConnectionStateChanged;
            }
            Dispose();
            ServerState.SetStateStop();
        }

        /// <summary>
        /// Return if the host is startes
        /// </summary>
        public bool IsLisening
        {
            get
            {
                return MessagingHub != null && MessagingHub.IsLisening;
            }
        }

        /// <summary>
        /// Return if the server have to by running
        /// </summary>
        public bool IsActive
        {
            get { return GlobalGalviren.Config.MirovikServer; }
        }

        /// <summary>
        /// Dispose the server
        /// </summary>
        public void Dispose()
        {
            if(MessagingHub != null)
            {
                MessagingHub.Dispose();
            }
        }


        public ListeningServerState ServerState
        {
            get
            {
                // The state is created once, starting as stopped with Error severity. Only this
                // instance gets the forwarding handler, so a state assigned through the setter is
                // not hooked.
                if (serverState == null)
                {
                    serverState = new ListeningServerState(Properties.Resources.MSS_ServerStopped, TraceEventType.Error, false, ListeningServerType.MirovikServer);
                    serverState.ChangeState += serverState_ChangeState;
                }
                return serverState;
            }
            set
            {
                serverState = value;
            }
        }

        static void serverState_ChangeState(OutputDevice sender, DeviceState state)
        {
            GlobalGalviren.ServerStateChange(sender, state);
        }

        #endregion
    }
    #endregion

}
