/*
 * Runs the server side of a SignalR channel to POS clients: it authenticates each connection,
 * binds it to one configured output device, and routes the packets it sends to that device's
 * PomClient. Every entry point first calls StartConnection. Connect and reconnect read the
 * Authorization and InstanceID headers and look up the device. They then either tie the device to
 * the caller's instance and add the connection to two groups, or send a "disconnect" packet back.
 * A stop releases that tie. Incoming packets are dispatched by CommandText to PomClient handlers
 * or to global logging.
 */
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using Galviren.Classes.Device;
using Galviren.Classes.ProcessingData;
using Galviren.Properties;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Galviren.Classes.Device.ServerService
{
    public class PomHub : Hub
    {
        /// <summary>
        /// Called first by every hub method and lifecycle override, so the global init sees the
        /// current Context before the hub-initialize event is raised.
        /// </summary>
        private void StartConnection()
        {
            GlobalGalviren.OnHubClientConnectionInit(this, new GlobalGalviren.HubClientConnectionInitArgs() { Context = Context });
            GlobalGalviren.GalvirenEvents.OnHubInitialize(this, new GalvirenGlobalEvents.HubInitializeArgs());
        }

        public void Ping()
        {
            StartConnection();
            GlobalGalviren.ServerManager.LogAction(string.Format("Client ping: {0}", Context.ConnectionId));
        }

        /// <summary>
        /// The device is resolved before the payload is parsed. A missing key or unknown device
        /// returns with no reply, and only GetOutputDevice's log line records it. Parse failures go
        /// to the global handler with the raw text. Failures while dispatching go to the device's
        /// own handler.
        /// </summary>
        public void Packet(string packetData)
        {
            StartConnection();
            string authKey = GetAuthorizationKeyFromHeader();
            var device = GetOutputDevice(authKey);
            if (device == null) return;

            Packet packet = null;
            try
            {
                packet = Galviren.Classes.Packet.Deserialize(packetData);
                if (packet == null)
                {
                    throw new System.Exception("Packet data hasn't valid format.");
                }
            }
            catch (System.Exception ex)
            {
                GlobalGalviren.HandleException(ex, false, packetData);
            }

            if (packet == null) return;
            try
            {
                switch (packet.CommandText)
                {
                    case "answer":
                        {
                            // GetOutputDevice only returns devices whose communicator is a
                            // PomClient, so this cast and the ones in the other cases yield a
                            // usable client.
                            var c = device.POSClient.Communicator as PomClient;
                            c.PomHub_ReceiveAnswerEvent(packet);
                            break;
                        }
                    case "job-status":
                        {
                            var c = device.POSClient.Communicator as PomClient;
                            c.PomHub_ReceiveStatusEvent(packet);
                            break;
                        }
                    case "disconnect":
                        {
                            GlobalGalviren.ServerManager.LogAction(string.Format("Client {0}, sent command: {1}", Context.ConnectionId, packet.CommandText));
                            break;
                        }
                    case "galviren-exception":
                        {
                            // PomServerHub.SendException writes the exception under the
                            // same "galviren-exception" key.
                            var ex = GalvirenMirovikException.DeserializeFromBase64(packet.Data["galviren-exception"].ToStringOrDefault()) as GalvirenMirovikException;
                            GlobalGalviren.HandleMessage(ex.EventType, ex.Message, false, false, packet);
                            break;
                        }
                    case "status":
                        {
                            var c = device.POSClient.Communicator as PomClient;
                            c.SetDevicesSates(packet);
                            break;
                        }
                    default:
                        GlobalGalviren.ServerManager.LogAction(string.Format("Client {0}, sent unknow command: {1}", Context.ConnectionId, packet.CommandText));
                        break;
                }
            }
            catch (System.Exception ex)
            {
                device.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Does not close the connection itself. It only sends a "disconnect" packet whose "text"
        /// entry PomServerHub.ReceiveDisconnect reads, and that stops the client's local server.
        /// The send runs on a background task after a one-second sleep, so the calling lifecycle
        /// method and its base handler finish first.
        /// </summary>
        private void ClientDisconnect(string connectionId, string message)
        {
            GlobalGalviren.ServerManager.LogAction(string.Format("Client disconnect command: {0}, msg:{1}", connectionId, message));

            Packet packet = new Packet
            {
                Guid = Guid.NewGuid().ToString(),
                CommandText = "disconnect",
                Data = new System.Collections.Generic.Dictionary<string, object>(),
                CreationTime = DateTime.Now
            };

            packet.Data.Add("text", message);
            GlobalGalviren.RunTask(() =>
            {
                System.Threading.Thread.Sleep(1000);
                Clients.Client(connectionId).Invoke("Packet", packet.Serialize());
            });

        }

        /// <summary>
        /// Makes the same key, device and instance checks as OnConnected with one difference. When
        /// another instance already holds the device, the connection is left with no groups and
        /// gets no disconnect packet.
        /// </summary>
        public override Task OnReconnected()
        {
            StartConnection();
            string authKey = GetAuthorizationKeyFromHeader();

            if (string.IsNullOrEmpty(authKey))
            {
                ClientDisconnect(Context.ConnectionId, Resources.MSS_NotAuthKey);
                return base.OnReconnected();
            }

            GlobalGalviren.ServerManager.LogAction(string.Format("Client reconnected: {0}", Context.ConnectionId));
            var device = GetOutputDevice(authKey);
            if (device != null)
            {
                var instanceId = GetServerInstanceFromHeader();
                if (string.IsNullOrEmpty(instanceId))
                {
                    ClientDisconnect(Context.ConnectionId, Resources.MSS_NotServerInstance);
                    return base.OnReconnected();
                }

                var client = device.POSClient.Communicator as PomClient;
                // Accepts the connection when the device is free, has no recorded instance, or is
                // held by this same instance. It then records the instance and joins the groups.
                if (!client.IsServerConnected || string.IsNullOrEmpty(client.ServerInstance) || client.ServerInstance == instanceId)
                {
                    client.ServerInstance = instanceId;
                    client.IsServerConnected = true;
                    Groups.Add(Context.ConnectionId, authKey);
                    Groups.Add(Context.ConnectionId, appDomain);
                }
            }
            else
            {
                ClientDisconnect(Context.ConnectionId, Resources.MSS_BadAuthKey);
            }
            return base.OnReconnected();
        }

        /// <summary>
        /// The checks run in order: key present, device found, instance header valid, instance not
        /// in conflict. Each failed check sends a disconnect packet carrying its own resource
        /// message.
        /// </summary>
        public override Task OnConnected()
        {
            StartConnection();
            string authKey = GetAuthorizationKeyFromHeader();

            if (string.IsNullOrEmpty(authKey))
            {
                ClientDisconnect(Context.ConnectionId, Resources.MSS_NotAuthKey);
                return base.OnConnected();
            }

            GlobalGalviren.ServerManager.LogAction(string.Format("Client connected: {0}", Context.ConnectionId));

            var device = GetOutputDevice(authKey);
            if (device != null)
            {
                var instanceId = GetServerInstanceFromHeader();
                if (string.IsNullOrEmpty(instanceId))
                {
                    ClientDisconnect(Context.ConnectionId, Resources.MSS_NotServerInstance);
                    return base.OnConnected();
                }

                var client = device.POSClient.Communicator as PomClient;
                // Conflict rule: the device is flagged connected, has a recorded instance, and
                // that instance differs from the header. Example: with the device bound to
                // instance A, a connection presenting B is rejected. A connection presenting A
                // again is accepted and rebinds.
                if (client.IsServerConnected && !string.IsNullOrEmpty(client.ServerInstance) && client.ServerInstance != instanceId)
                {
                    ClientDisconnect(Context.ConnectionId, Resources.MSS_BadServerInstaceConfig);
                }
                else
                {
                    client.ServerInstance = instanceId;
                    client.IsServerConnected = true;
                    // The connection joins a group named by its auth key and a group named by this
                    // process's ServerClientKey. Messages can then be addressed per device or to
                    // every accepted connection.
                    Groups.Add(Context.ConnectionId, authKey);
                    Groups.Add(Context.ConnectionId, appDomain);
                }
            }
            else
            {
                ClientDisconnect(Context.ConnectionId, Resources.MSS_BadAuthKey);
            }
            return base.OnConnected();
        }

        /// <summary>
        /// The hub's own configured ServerClientKey, used as a shared group name.
        /// </summary>
        private string appDomain
        {
            get { return GlobalGalviren.Config.ServerClientKey; }
        }

        /// <summary>
        /// Only an explicit stop releases the device. A timeout just logs, so ServerInstance and
        /// IsServerConnected stay set. Until the same instance returns or a stop arrives,
        /// OnConnected from a different instance is rejected.
        /// </summary>
        public override Task OnDisconnected(bool stopCalled)
        {
            StartConnection();
            if (stopCalled)
            {
                GlobalGalviren.ServerManager.LogAction(string.Format("Client disconnected: {0}", Context.ConnectionId));
                string authKey = GetAuthorizationKeyFromHeader();
                if (!string.IsNullOrEmpty(authKey))
                {
                    var device = GetOutputDevice(authKey);
                    if (device != null)
                    {
                        var instanceId = GetServerInstanceFromHeader();
                        var client = device.POSClient.Communicator as PomClient;
                        // Releases the device only if the stopping connection presents a valid
                        // instance that matches the recorded one, or the device has none recorded.
                        // A stop from a foreign instance cannot unbind the owner.
                        if (!string.IsNullOrEmpty(instanceId) && (string.IsNullOrEmpty(client.ServerInstance) || client.ServerInstance == instanceId))
                        {
                            // Failures removing a group are swallowed so the ServerInstance and
                            // IsServerConnected reset below still happens.
                            try
                            {
                                Groups.Remove(Context.ConnectionId, authKey);
                            }
                            catch (System.Exception) { }
                            try
                            {
                                Groups.Remove(Context.ConnectionId, appDomain);
                            }
                            catch (System.Exception) { }

                            client.ServerInstance = "";
                            client.IsServerConnected = false;
                        }
                    }
                }
            }
            else
            {
                GlobalGalviren.ServerManager.LogAction(string.Format("Client timeout: {0}", Context.ConnectionId));
            }
            return base.OnDisconnected(stopCalled);
        }

        /// <summary>
        /// A raw header shorter than five characters yields "". Otherwise the value is unescaped
        /// and its first four characters are dropped. Example: PomServerHub sends the escaped form
        /// of "key=abc", which is "key%3Dabc"; unescaping gives "key=abc", and Substring(4) gives
        /// "abc".
        /// </summary>
        private string GetAuthorizationKeyFromHeader()
        {
            string authKey = Context.Request.Headers.Get("Authorization");
            if (string.IsNullOrWhiteSpace(authKey) || authKey.Length < 5)
            {
                return "";
            }

            authKey = Uri.UnescapeDataString(authKey).Substring(4);

            if (string.IsNullOrWhiteSpace(authKey) || authKey.Length < 1)
            {
                return "";
            }

            return authKey;
        }

        /// <summary>
        /// A missing header makes Uri.UnescapeDataString throw on null. That case, and any
        /// unescaped value shorter than 16 characters, yields "", which callers treat as no
        /// instance.
        /// </summary>
        private string GetServerInstanceFromHeader()
        {
            string instance = "";
            try
            {
                instance = Uri.UnescapeDataString(Context.Request.Headers.Get("InstanceID"));
                if (string.IsNullOrWhiteSpace(instance) || instance.Length < 16)
                {
                    throw new Exception();
                }
            }
            catch (Exception)
            {
                instance = "";
            }

            return instance;
        }

        /// <summary>
        /// Returns the first output device configured as a POS server client of the PomServer type
        /// whose ClientKey equals the key exactly. It returns null, with a log line, when the key
        /// is blank, nothing matches, or the match has no PomClient communicator.
        /// </summary>
        private OutputDevice GetOutputDevice(string clientKey)
        {
            if (string.IsNullOrWhiteSpace(clientKey))
            {
                GlobalGalviren.ServerManager.LogAction(string.Format("Client {0}, no authkey", Context.ConnectionId));
                return null;
            }

            var device = GlobalGalviren.OutputDevices.Where(x => x.ConfigDevice?.DeviceType == DeviceType.POSServerClient &&
                x.ConfigDevice.ConfigPOSClient?.ClientType == POSClientType.PomServer &&
                x.ConfigDevice.ConfigPOSClient?.ClientKey == clientKey).FirstOrDefault();

            if (device == null || !(device.POSClient?.Communicator is PomClient))
            {
                GlobalGalviren.ServerManager.LogAction(string.Format("Client {0}, device not found, key {1}", Context.ConnectionId, clientKey));
                return null;
            }

            return device;
        }
    }
}
