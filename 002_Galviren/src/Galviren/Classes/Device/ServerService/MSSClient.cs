/*
 * Keeps a duplex WCF connection over net.tcp to a MessagingHub service, sending serialized packets
 * and passing received packet text to a caller-supplied handler. Initialize stores that handler
 * and the registration-packet factory, connects once, then starts a background loop. On each
 * wake-up the loop either rebuilds the channel factory or sends the registration packet as a
 * keep-alive. Senders and failed sends never reconnect by themselves; they signal the loop through
 * the shared controlConnectionArs event and wait. ConnectionState becomes Connected only when a
 * send completes or a packet arrives, while IsConnected reflects only the factory's WCF state, and
 * the disposed flag stops the loop, sends and receives.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Galviren.Classes.Device.ServerService
{
	/// <summary>
	/// Communication layer between local source of packets and remote MSS (MessagingHub service)
	/// </summary>
	[CallbackBehavior(UseSynchronizationContext = false)]
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
	public class MSSClient : IMessagingHubTransportLayerProvider, IMessagingClientCallback
	{
		public delegate void ConnectionStateChangedEventHandler(object sender, ConnectionStateChangedEventArgs e);

		public class ConnectionStateChangedEventArgs
		{
			public ConnectionStateChangedEventArgs()
			{
				OldState = ConnectionStateType.Disconnected;
				NewState = ConnectionStateType.Disconnected;
			}

			public ConnectionStateType OldState { get; set; }
			public ConnectionStateType NewState { get; set; }
		}

		/// <summary>
		/// Thrown by LowSendPacket when the channel is faulted; SendPacketRepeat catches only this
		/// type to retry, so any other exception ends a send at once.
		/// </summary>
		[Serializable()]
		public class PacketNotSentException : Exception
		{
			public PacketNotSentException()
				: base()
			{
			}

			public PacketNotSentException(string message)
				: base(message)
			{
			}

			public PacketNotSentException(string message, Exception inner)
				: base(message, inner)
			{
			}

			protected PacketNotSentException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
				: base(info, context)
			{
			}
		}

		/// <summary>
		/// Connecting is set before the factory opens, Reconnecting when a sender has to wait for
		/// the control loop, Connected only after a send completes or a packet arrives.
		/// </summary>
		public enum ConnectionStateType
		{
			Disconnected,
			Connecting,
			Connected,
			Reconnecting,
		}

		public event ConnectionStateChangedEventHandler ConnectionStateChanged;
		object connectionStateChangedLock = new object();

		/// <summary>
		/// Session identity captured in Initialize and reapplied on the WCF callback thread in
		/// BeginOnReceivePacket.
		/// </summary>
		private string sourceThreadIdent;

		public MSSClient()
		{
		}

		/// <summary>
		/// Runs the same shutdown as Close, including the disconnect packet when the factory is
		/// still open.
		/// </summary>
		~MSSClient()
		{
			ForceCloseProxy();
		}

		public ConnectionStateType ConnectionState
		{
			get
			{
				return connectionState;
			}
			set
			{
				// The event args are built inside the lock only when the value really changes, and
				// the event is raised after the lock is released, so handlers never run while
				// holding it; assigning the current value raises nothing.
				ConnectionStateChangedEventArgs state = null;
				lock (connectionStateChangedLock)
				{
					if (connectionState != value)
					{
						state = new ConnectionStateChangedEventArgs()
						{
							NewState = value,
							OldState = connectionState
						};
					}
					connectionState = value;
				}
				// A throwing subscriber is only logged, so it cannot break callers such as the
				// send callback or the factory event handlers that set this property.
				if (state != null && ConnectionStateChanged != null)
				{
					try
					{
						ConnectionStateChanged(this, state);
					}
					catch (Exception ex)
					{
						GlobalGalviren.HandleException(ex, false);
					}
				}
			}
		}
		/// <summary>
		/// Replaced on every reconnect; ForceCloseProxy shuts the previous instance down first.
		/// </summary>
		DuplexChannelFactory<IMessagingHub> dupFactory;
		/// <summary>
		/// Channel created from the current factory; LowSendPacket reads it into a local before
		/// sending.
		/// </summary>
		IMessagingHub clientProxy;
		ConnectionStateType connectionState = ConnectionStateType.Disconnected;
		/// <summary>
		/// All timeouts are whole seconds; null means 5, 5, 1200 and 120 seconds for the binding,
		/// and 10 seconds for the control loop's wake-up interval.
		/// </summary>
		public int? OpenTimeout { get; set; }
		public int? CloseTimeout {  get; set; }
		public int? ReceiveTimeout {  get; set; }
		public int? SendTimeout {  get; set; }
		public int? ControlConnectionTimeout {  get; set; }

		/// <summary>
		/// Setup failures are caught here: the state goes back to Disconnected, the error is logged
		/// and a balloon warning is shown, so callers get no exception.
		/// </summary>
		private void InitializeAndConnect(string urlAddress)
		{
			try
			{
				var binding = new NetTcpBinding(SecurityMode.None)
				{
					// Set up larger than normal quotas, depending on the situation.
					ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max,
					MaxBufferPoolSize = 2147483647L,
					MaxBufferSize = int.MaxValue,
					MaxReceivedMessageSize = 2147483647L,
					OpenTimeout = new TimeSpan(0, 0, OpenTimeout ?? 5),
					CloseTimeout = new TimeSpan(0, 0, CloseTimeout ?? 5),
					ReceiveTimeout = new TimeSpan(0, 0, ReceiveTimeout ?? 20 * 60),
					SendTimeout = new TimeSpan(0, 0, SendTimeout ?? 120),
				};

				if (GlobalGalviren.AspNetBackgroundApp)
				{
					GlobalGalviren.HandleMessage(TraceEventType.Information, string.Format("MSS Server url address {0}", urlAddress), false);
				}


				urlAddress = urlAddress.Replace("https", "http").Replace("http", "net.tcp");
				if (!urlAddress.EndsWith("/"))
				{
					urlAddress += "/";
				}
				urlAddress += "MessagingHub.svc";

				EndpointAddress address = new EndpointAddress(urlAddress);

				// The old factory is closed before it is replaced, so its open channel and event
				// handlers are not left running beside the new one.
				ForceCloseProxy();

				// Passing this as the callback instance routes server-initiated calls to
				// BeginOnReceivePacket on this object.
				dupFactory = new DuplexChannelFactory<IMessagingHub>(this, binding, address);

				dupFactory.Closed += new EventHandler(dupFactory_Closed);
				dupFactory.Closing += new EventHandler(dupFactory_Closing);
				dupFactory.Opening += new EventHandler(dupFactory_Opening);
				dupFactory.Opened += new EventHandler(dupFactory_Opened);
				dupFactory.Faulted += new EventHandler(dupFactory_Faulted);

				ConnectionState = ConnectionStateType.Connecting;
				dupFactory.Open();

				clientProxy = dupFactory.CreateChannel();
				clientProxyInitialized = true;

				try
				{

					// The registration packet announces this client; its completion is what first
					// marks the state Connected, and any failure wakes the control loop at once
					// instead of after a full interval.
					LowSendPacket(GetRegistrationPacketMethod(), new TimeSpan(0, 0, 1));
				}
				catch (CommunicationObjectFaultedException e)
				{
					if (GlobalGalviren.IsDebugMSS)
					{
						GlobalGalviren.HandleException(e, false, "Inicializácia padla: " + e.Message, TraceEventType.Warning);
					}
					controlConnectionArs.Set();
				}
				catch (Exception e)
				{
					GlobalGalviren.HandleException(e, false);
					controlConnectionArs.Set();
				}
			}
			catch (Exception ex)
			{
				ConnectionState = ConnectionStateType.Disconnected;
				string testMessage = String.Format(Galviren.Properties.Resources.MSS_ConnectionFailed2, urlAddress);
				GlobalGalviren.HandleException(ex, false);
				GlobalGalviren.RefreshFunction(false);
				GlobalGalviren.GalvirenNotifyIcon.ShowBalloonTip(testMessage, ToolTipIcon.Warning, true);
			}
		}

		/// <summary>
		/// Orderly shutdown: a disconnect packet if the factory is open, then Close, then Abort if
		/// Close threw; every exception is swallowed because this runs from the finalizer and right
		/// before a reconnect.
		/// </summary>
		private void ForceCloseProxy()
		{
			if (dupFactory != null )
			{
				bool orderlyCloseSuccessed = false;
				try
				{
					try
					{
						// Limited to one second so a dead server cannot stall shutdown for long.
						if (IsOpen)
						{
							var registrationPacket = GetRegistrationPacketMethod().Clone();
							registrationPacket.CommandText = "disconnect";
							LowSendPacket(registrationPacket, TimeSpan.FromMilliseconds(1000));
						}
					}
					catch (Exception e)
					{
						if (GlobalGalviren.IsDebugMSS)
						{
							GlobalGalviren.HandleException(e, false, "Pri snahe o odpojenie: " + e.Message, TraceEventType.Warning);
						}
					}

					try
					{
						try
						{
							try
							{
								dupFactory.Close();
								orderlyCloseSuccessed = true;
							}
							catch (CommunicationObjectFaultedException e)
							{
								if (GlobalGalviren.IsDebugMSS)
								{
									GlobalGalviren.HandleException(e, false, "Pri snahe o close kanála: " + e.Message, TraceEventType.Warning);
								}
							}
							catch (Exception e)
							{
								if (GlobalGalviren.IsDebugMSS)
								{
									GlobalGalviren.HandleException(e, false);
								}
							}
						}
						catch (Exception) { }

						// Abort tears the factory down without the closing handshake that just
						// failed.
						if (!orderlyCloseSuccessed)
						{
							dupFactory.Abort();
						}
					}
					catch (CommunicationObjectFaultedException e)
					{
						if (GlobalGalviren.IsDebugMSS)
						{
							GlobalGalviren.HandleException(e, false, "Pri snahe o close kánala: " + e.Message, TraceEventType.Warning);
						}
					}
					catch (Exception e)
					{
						if (GlobalGalviren.IsDebugMSS)
						{
							GlobalGalviren.HandleException(e, false, "Pri snahe o close kanála: " + e.Message, TraceEventType.Warning);
						}
					}
				}
				catch (Exception) { }
			}
		}

		Action<string> OnReceivePacket { get; set; }
		Func<Packet> GetRegistrationPacketMethod { get; set; }

		/// <summary>
		/// Auto-reset, so each Set wakes the control loop once, and several Sets made before it
		/// waits count as a single wake-up.
		/// </summary>
		AutoResetEvent controlConnectionArs = new AutoResetEvent(false);
		/// <summary>
		/// Must run before SendPacket, because it sets the handlers and creates the first proxy;
		/// each call starts another control loop.
		/// </summary>
		public void Initialize(string serverUrl, Action<string> onReceivePacket, Func<Packet> getRegistrationPacketMethod, int? reconnectIntervalMiliseconds)
		{
			sourceThreadIdent = Galviren.Core.ClientSessionManagement.ClientIdentThread;

			OnReceivePacket = onReceivePacket;
			GetRegistrationPacketMethod = getRegistrationPacketMethod;

			if (reconnectIntervalMiliseconds.HasValue)
			{
				// Example: 2500 ms gives 2 seconds by integer division; values under 1000 are
				// ignored and the 10-second default stays.
				if (reconnectIntervalMiliseconds >= 1000)
				{
					ControlConnectionTimeout = reconnectIntervalMiliseconds / 1000;
				}
			}

			InitializeAndConnect(serverUrl);

			GlobalGalviren.RunTask(() =>
			{
				var defaultTimeout = new TimeSpan(0, 0, ControlConnectionTimeout ?? 10);
				var timeout = defaultTimeout;
				bool reinitializationRequired = false;

				DateTime? lastReinitializationFailure = null;
				int lastReinitializationFailureCount = 0;

				while (!disposed)
				{
					try
					{
						// Wakes when signalled or when the timeout expires: 1 second after a
						// failure, otherwise the default interval.
						controlConnectionArs.WaitOne(timeout);

						if (lastReinitializationFailure != null)
						{
							// Keeps at least about one second between a failure and the next
							// attempt; for example, a failure 300 ms ago gives a 700 ms sleep.
							int wait1secMilisecs = (int)(DateTime.Now - lastReinitializationFailure.Value).TotalMilliseconds;

							if (wait1secMilisecs < 900)
							{
								Thread.Sleep(1000 - wait1secMilisecs);
							}

							// Back-off for repeated failures: 11 to 19 failures add 5 s, 20 to 29
							// add 10 s, and from 50 on the extra wait stays at 25 s.
							if (lastReinitializationFailureCount > 10)
							{
								GlobalGalviren.HandleMessage(TraceEventType.Information, string.Format(Galviren.Properties.Resources.MSS_ReconnectingFailed, lastReinitializationFailureCount, 5 * Math.Min(5, lastReinitializationFailureCount / 10)), false);
								Thread.Sleep(5000 * Math.Min(5, lastReinitializationFailureCount / 10));
							}
						}

						// Checked again because the sleeps above can span a Dispose.
						if (disposed) break;

						// Rebuilds when a previous pass failed, when no channel was ever created,
						// or when the factory is not in the Opened state.
						if (reinitializationRequired || !clientProxyInitialized || !IsConnected)
						{
							try
							{
								Close();
							}
							catch (Exception e)
							{
								GlobalGalviren.HandleException(e, false);
							}

							// InitializeAndConnect catches its own errors, so a failed reconnect
							// does not reach the catch below; the loop retries on its next
							// wake-up.
							InitializeAndConnect(serverUrl);

							reinitializationRequired = false;
							timeout = defaultTimeout;
						}
						else if (IsConnected)
						{
							if (disposed) break;

							// Keep-alive: while connected, every wake-up resends the registration
							// packet with a 5 s wait, and success clears the failure history.
							LowSendPacket(GetRegistrationPacketMethod(), new TimeSpan(0, 0, 5));

							timeout = defaultTimeout;

							lastReinitializationFailure = null;
							lastReinitializationFailureCount = 0;
						}
					}
					catch (Exception e)
					{
						// Faulted-channel exceptions are expected here and not logged; any
						// exception forces a rebuild after 1 second and counts toward the
						// back-off.
						if (!(e is CommunicationObjectFaultedException))
						{
							GlobalGalviren.HandleException(e, false);
						}

						timeout = TimeSpan.FromMilliseconds(1000);
						reinitializationRequired = true;

						lastReinitializationFailure = DateTime.Now;
						lastReinitializationFailureCount++;
					}
				}
			});
		}

		/// <summary>
		/// Returns null instead of a task after Dispose; otherwise errors inside the task are
		/// logged and wake the control loop. Each attempt waits up to 3 seconds for the send to
		/// complete.
		/// </summary>
		public Task SendPacket(Packet packet)
		{
			if (disposed)
			{
				if (GlobalGalviren.IsDebugMSS)
				{
					GlobalGalviren.HandleMessage(TraceEventType.Information, string.Format("disposed: {0}", packet.CommandText), false);
				}
				return null;
			}

			var task = GlobalGalviren.RunTask(() =>
				{
					try
					{
						SendPacketRepeat(packet, 0, new TimeSpan(0, 0, 3));
					}
					catch (Exception ex)
					{
						GlobalGalviren.HandleException(ex, false);
						controlConnectionArs.Set();
					}
				});
			return task;
		}

		/// <summary>
		/// At most two attempts (iterationNo 0 and 1); the third call throws. Each attempt waits up
		/// to 5 s, polling every 400 ms, for the loop to reconnect, so a dead link fails after
		/// about 10 s. After Dispose the packet is dropped silently.
		/// </summary>
		private void SendPacketRepeat(Packet packet, int iterationNo, TimeSpan receiveTimeout)
		{
			if (iterationNo >= 2)
			{
				throw new Exception(String.Format("Message '{1}' cannot be sent (iterationNo:{2}). Packet:{0}", packet.Guid, packet.CommandText, iterationNo));
			}

			// Readiness uses ConnectionState rather than IsConnected, so a factory that opened but
			// never completed a send still counts as not ready.
			if (!clientProxyInitialized || ConnectionState != ConnectionStateType.Connected)
			{
				ConnectionState = ConnectionStateType.Reconnecting;
				controlConnectionArs.Set();

				DateTime begin = DateTime.Now;

				while ((DateTime.Now - begin).TotalSeconds < 5)
				{
					if (disposed)
					{
						return;
					}

					if (!clientProxyInitialized || ConnectionState != ConnectionStateType.Connected)
					{
						if (GlobalGalviren.IsDebugMSS)
						{
							GlobalGalviren.HandleMessage(TraceEventType.Information, string.Format("waiting for initialization: {0}", packet.CommandText), false);
						}
						Thread.Sleep(400);
					}
					else
					{
						if (GlobalGalviren.IsDebugMSS)
						{
							GlobalGalviren.HandleMessage(TraceEventType.Information, string.Format("Initialized: {0}", packet.CommandText), false);
						}
						break;
					}
				}
			}

			if (disposed)
			{
				return;
			}

			if (!clientProxyInitialized || ConnectionState != ConnectionStateType.Connected)
			{
				SendPacketRepeat(packet, ++iterationNo, receiveTimeout);
				return;
			}

			try
			{
				if (GlobalGalviren.IsDebugMSS && packet.CommandText != "reg")
				{
					GlobalGalviren.HandleMessage(TraceEventType.Information, string.Format("sending: {0} / {1}", packet.CommandText, packet.Guid), false);
				}
				LowSendPacket(packet, receiveTimeout);
			}
			catch (PacketNotSentException)
			{
				//try again
				SendPacketRepeat(packet, ++iterationNo, receiveTimeout);
			}
		}

		/// <summary>
		/// Starts an asynchronous send and waits up to receiveTimeout for its completion; if it
		/// times out, the method returns normally without calling EndOnSendPacket.
		/// </summary>
		private void LowSendPacket(Packet packet, TimeSpan receiveTimeout)
		{
			var str = packet.Serialize();
			str = Compress(str);

			AutoResetEvent ars = new AutoResetEvent(false);
			// Local copy, so a reconnect that swaps clientProxy mid-call does not change which
			// channel this send begins and ends on.
			IMessagingHub proxy = clientProxy;
			IAsyncResult sent = null;
			try
			{
				if (GlobalGalviren.IsDebugParams("RawMSSLog"))
				{
					GlobalGalviren.HandleMessage(TraceEventType.Information, "Sending: " + str.Replace("\r", "").Replace("\n", "").Replace("\t", ""), false);
				}


				// The caller's session id is captured here and restored on the callback thread,
				// which is not the calling thread.
				string srcSession= Galviren.Core.ClientSessionManagement.ClientIdentThread;

				sent = proxy.BeginOnSendPacket(str, (IAsyncResult ar) =>
				{
					if (!string.IsNullOrWhiteSpace(srcSession))
					{
						Galviren.Core.ClientSessionManagement.SetCurrentSessionId(srcSession);
					}

					ConnectionState = ConnectionStateType.Connected;
					ars.Set();
					if (GlobalGalviren.IsDebugMSS && packet.CommandText != "reg")
					{
						GlobalGalviren.HandleMessage(TraceEventType.Information, string.Format("received: {0} / {1}", packet.CommandText, packet.Guid), false);
					}
				}, null);
			}
			catch (CommunicationObjectFaultedException e)
			{
				// Failures whose message contains "The server did not provide a meaningful reply"
				// are logged only in debug mode; all others are always logged.
				if (!e.Message.Contains("The server did not provide a meaningful reply") || GlobalGalviren.IsDebugMSS)
				{
					GlobalGalviren.HandleException(e, false);
				}

				//response and connection was closed...
				controlConnectionArs.Set();

				throw new PacketNotSentException();
			}

			// a send that failed on the wire (relay gone) throws here, so it reaches the reconnect loop
			if (ars.WaitOne(receiveTimeout) && sent != null)
				proxy.EndOnSendPacket(sent);
		}


		/// <summary>
		/// Only Faulted and Closed change ConnectionState; the Opened, Opening and Closing handlers
		/// only log in debug mode.
		/// </summary>
		void dupFactory_Faulted(object sender, EventArgs e)
		{
			ConnectionState = ConnectionStateType.Disconnected;
			if (GlobalGalviren.IsDebugMSS)
			{
				GlobalGalviren.HandleMessage(TraceEventType.Information, "WCF - faulted", false);
			}
		}

		void dupFactory_Opened(object sender, EventArgs e)
		{
			if (GlobalGalviren.IsDebugMSS)
			{
				GlobalGalviren.HandleMessage(TraceEventType.Information, "WCF - opened", false);
			}
		}

		void dupFactory_Opening(object sender, EventArgs e)
		{
			if (GlobalGalviren.IsDebugMSS)
			{
				GlobalGalviren.HandleMessage(TraceEventType.Information, "WCF - opening", false);
			}
		}

		void dupFactory_Closing(object sender, EventArgs e)
		{
			if (GlobalGalviren.IsDebugMSS)
			{
				GlobalGalviren.HandleMessage(TraceEventType.Information, "WCF - closing", false);
			}
		}

		void dupFactory_Closed(object sender, EventArgs e)
		{
			ConnectionState = ConnectionStateType.Disconnected;
			if (GlobalGalviren.IsDebugMSS)
			{
				GlobalGalviren.HandleMessage(TraceEventType.Information, "WCF - closed", false);
			}
		}

		/// <summary>
		/// Does not set disposed, so the control loop reconnects on its next wake-up.
		/// </summary>
		public void Close()
		{
			ForceCloseProxy();
			ConnectionState = ConnectionStateType.Disconnected;
		}

		/// <summary>
		/// The disposed flag is set before closing, so the loop, SendPacketRepeat and the receive
		/// path all stop; the loop exits only after its current wait ends.
		/// </summary>
		public void Dispose()
		{
			disposed = true;

			Close();

			ConnectionState = ConnectionStateType.Disconnected;
		}

		/// <summary>
		/// Set once the first channel exists; nothing in this class sets it back to false.
		/// </summary>
		private bool clientProxyInitialized = false;
		bool disposed = false;
		/// <summary>
		/// Indikátor jestli klientská proxy je otevřená
		/// </summary>
		public bool IsOpen
		{
			// Reads the factory's state, not the channel's; an exception while reading it counts
			// as not open.
			get
			{
				try
				{
					return dupFactory != null && dupFactory.State == CommunicationState.Opened;
				}
				catch (Exception e)
				{
					GlobalGalviren.HandleException(e, false);
					return false;
				}
			}
		}


		#region znásobení výjimek pri přechodu do Galviren.Core - pomáhá pri řešení problémů na uživatelské stanici
		/// <summary>
		/// Example: the message "a|**| detail|**| b" is rethrown as a new exception "detail"
		/// wrapping the original; it is logged first either way.
		/// </summary>
		internal void ThrowEx(Exception ex)
		{
			if (ex != null && ex.Message.IndexOf("|**| ") >= 0)
			{
				ex = new Exception(
					ex.Message.Substring(
						ex.Message.IndexOf("|**| ") + "|**| ".Length,
						ex.Message.IndexOf("|**| ", ex.Message.IndexOf("|**| ") + "|**| ".Length) - ex.Message.IndexOf("|**| ") - "|**| ".Length
					), ex
				);
			}

			try
			{
				GlobalGalviren.HandleException(ex, false);
			}
			catch (Exception) { }

			throw ex;
		}
		#endregion znásobení výjimek pri přechodu do Galviren.Core - pomáhá pri řešení problémov na uživatelské stanici

		/// <summary>
		/// Synchronous path: it runs the handler on the calling thread and always returns null.
		/// </summary>
		public string ReceivePacket(string packetData)
		{
			if (disposed)
			{
				return null;
			}

			OnReceivePacket?.Invoke(packetData);

			return null;
		}


		#region IMessagingClientCallback Members

		/// <summary>
		/// Restores the session captured in Initialize, treats any incoming packet as proof the
		/// link is up, and hands the handler to a task so the WCF callback returns at once. An
		/// empty delegate's BeginInvoke supplies the IAsyncResult and invokes WCF's callback when
		/// it completes.
		/// </summary>
		public IAsyncResult BeginOnReceivePacket(string packetData, AsyncCallback callback, object asyncState)
		{

			if (sourceThreadIdent != null)
			{
				Galviren.Core.ClientSessionManagement.SetCurrentSessionId(sourceThreadIdent);
			}

			ConnectionState = ConnectionStateType.Connected;

			packetData = Decompress(packetData);

			if (GlobalGalviren.IsDebugParams("RawMSSLog"))
			{
				GlobalGalviren.HandleMessage(TraceEventType.Information, "Receiving: " + packetData.Replace("\r", "").Replace("\n", "").Replace("\t", ""), false);
			}

			if (!disposed && OnReceivePacket != null)
			{
				GlobalGalviren.RunTask(() =>
				{
					OnReceivePacket?.Invoke(packetData);
				});
			}

			Action<string> action = (string fake) => { };
			return action.BeginInvoke("", callback, asyncState);
		}

		/// <summary>
		/// The result must come from BeginOnReceivePacket, since the remoting AsyncResult cast is
		/// how the empty delegate is recovered for EndInvoke.
		/// </summary>
		public void EndOnReceivePacket(IAsyncResult result)
		{
			var action = ((Action<string>)((System.Runtime.Remoting.Messaging.AsyncResult)result).AsyncDelegate);
			action.EndInvoke(result);
		}

		/// <summary>
		/// All three derive from the factory state alone, not from ConnectionState.
		/// </summary>
		public bool IsListening => IsOpen;
		public bool IsConnected => IsOpen;
		public bool IsDisconnected => !IsOpen;
		#endregion

		/// <summary>
		/// Both return their input unchanged, so packets travel as plain serialized text; Compress
		/// runs on every send and Decompress on every receive.
		/// </summary>
		public string Compress(string data)
		{
			return data;
		}
		public string Decompress(string data)
		{
			return data;
		}
	}
}
