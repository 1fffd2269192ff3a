// Stand-in for the lorviTo Cloud messaging relay ("Mirovik" MSS, net.tcp://<host>:<port>/MessagingHub.svc), which is
// outside the repo: a WCF duplex service on 127.0.0.1 speaking IMessagingHub / IMessagingClientCallback (ServerService.cs).
// Its contracts below carry the same wire names, with the callback one-way: Mono's service side does not pair a
// callback's reply with its request on a duplex session (it takes the client's next request for the reply), so the
// relay sends packets one-way and drops the clients' replies (Action "*").
// It only routes and reports what it holds:
// - per connection: the client key, the groups a server serves ("SubscribedGroups" of its "reg") and the groups a
//   client waits for ("InterestGroups"), the server's StateValues (EnqueuedJobs);
// - "job" goes to the first live server of the packet's groups; "answer", "galviren-exception", "job-status" and
//   the rest go to the connections whose client key is among the packet's groups;
// - "reg" and "state-request" are answered with "state-info"; every packet sent carries the relay's state and the
//   receiver's: a group is Online while a live server serves it, Offline once its server is gone, NotFound if no
//   server ever served it; a key is Online when it serves, waits for or was given a group, else NotFound;
// - "get-free-destination-group" gives the key its group, else a group some client waits for that no server has
//   taken, else a new name; a server is live until "disconnect", a failed send or 60 s without "reg".
// Usage: mono MirovikRelay.exe <port>   (the programs' cloud URL is then http://127.0.0.1:<port>/)
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Galviren.Classes;
using Galviren.Classes.Device.ServerService;
using Newtonsoft.Json;

namespace MirovikRelay
{
    [ServiceContract(Name = "IMessagingHub", CallbackContract = typeof(IRelayCallback), SessionMode = SessionMode.Allowed)]
    public interface IRelayHub
    {
        [OperationContract]
        string OnSendPacket(string packetData);

        [OperationContract(Action = "*", IsOneWay = true)]
        void Unmatched(Message message);
    }

    [ServiceContract(Name = "IMessagingClientCallback")]
    public interface IRelayCallback
    {
        [OperationContract(IsOneWay = true)]
        void OnReceivePacket(string packetData);
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, AddressFilterMode = AddressFilterMode.Any)]
    public class RelayStandIn : IRelayHub
    {
        class Connection
        {
            public string Session;
            public IContextChannel Channel;
            public IRelayCallback Callback;
            public string Key = "";
            public bool IsServer, Registered;
            public List<string> Groups = new List<string>(), Interest = new List<string>();
            public Dictionary<string, object> StateValues = new Dictionary<string, object>();
            public DateTime LastReg;
            public bool LiveServer => IsServer && DateTime.Now - LastReg < TimeSpan.FromSeconds(60);
        }

        readonly object sync = new object();
        readonly List<Connection> connections = new List<Connection>();
        readonly Dictionary<string, string> owners = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase); // group -> key
        ServiceHost host;

        public Action<string> Log;
        public int Port { get; private set; }
        public string Url => "http://127.0.0.1:" + Port + "/";

        public void Start(int port) {
            Port = port;
            var binding = new NetTcpBinding(SecurityMode.None) {
                ReaderQuotas = XmlDictionaryReaderQuotas.Max, MaxBufferPoolSize = int.MaxValue, MaxBufferSize = int.MaxValue,
                MaxReceivedMessageSize = int.MaxValue, ReceiveTimeout = TimeSpan.FromMinutes(20), SendTimeout = TimeSpan.FromSeconds(30) };
            host = new ServiceHost(this);
            host.AddServiceEndpoint(typeof(IRelayHub), binding, "net.tcp://127.0.0.1:" + port + "/MessagingHub.svc");
            host.Open();
        }

        public void Stop() {
            List<Connection> all;
            lock (sync) {
                all = connections.ToList();
                connections.Clear();
            }
            foreach (var c in all) c.Channel.Abort();
            // Close, not Abort: under Mono, Abort disposes the listener loop's handle while the loop still sets it
            try { host.Close(TimeSpan.FromSeconds(5)); } catch (Exception) { host.Abort(); }
        }

        public string OnSendPacket(string packetData) {
            try {
                Receive(packetData, OperationContext.Current);
            } catch (Exception ex) {
                Log?.Invoke("error: " + ex.Message);
            }
            return null;
        }

        public void Unmatched(Message message) { }

        void Receive(string packetData, OperationContext ctx) {
            Packet p = JsonConvert.DeserializeObject<Packet>(packetData);
            string cmd = (p.CommandText ?? "").ToLowerInvariant();
            List<string> dest = (p.DestinationGroups ?? new List<string>()).Select(x => (x ?? "").Trim()).Where(x => x.Length > 0).ToList();
            lock (sync) {
                Connection c = connections.FirstOrDefault(x => x.Session == ctx.SessionId);
                if (c == null)
                    connections.Add(c = new Connection { Session = ctx.SessionId });
                c.Channel = ctx.Channel;
                c.Callback = ctx.GetCallbackChannel<IRelayCallback>();
                c.Key = (p.SourceClientKey ?? "").Trim();
                if ((cmd != "reg" || !c.Registered) && cmd != "state-request")
                    Log?.Invoke(string.Format("{0:HH:mm:ss} {1} from {2} to {3}", DateTime.Now, cmd, c.Key, string.Join(",", dest)));
                switch (cmd) {
                    case "reg":
                        c.Registered = true;
                        c.IsServer = p.Data.ContainsKey("SubscribedGroups");
                        c.Groups = Split(p.Data, "SubscribedGroups");
                        c.Interest = Split(p.Data, "InterestGroups");
                        c.StateValues = p.StateValues ?? new Dictionary<string, object>();
                        c.LastReg = DateTime.Now;
                        foreach (string g in c.Groups.Where(x => !owners.ContainsKey(x))) owners[g] = c.Key;
                        Send(c, NewPacket("state-info"));
                        break;
                    case "state-request":
                        Send(c, NewPacket("state-info"));
                        break;
                    case "disconnect":
                        connections.Remove(c);
                        break;
                    case "job":
                        Connection server = connections.FirstOrDefault(x => x != c && x.LiveServer && (x.Groups.Intersect(dest, StringComparer.OrdinalIgnoreCase).Any() || dest.Contains(x.Key)));
                        Send(server ?? c, server != null ? p : NewPacket("state-info"));
                        break;
                    case "get-free-destination-group":
                        Packet answer = NewPacket(cmd);
                        answer.Data["new-destination-group"] = FreeGroup(c.Key);
                        Send(c, answer);
                        break;
                    default:
                        foreach (Connection to in connections.Where(x => x != c && dest.Contains(x.Key, StringComparer.OrdinalIgnoreCase)).ToList())
                            Send(to, p);
                        break;
                }
            }
        }

        static List<string> Split(Dictionary<string, object> data, string key) {
            return data.TryGetValue(key, out object v) && v != null
                ? v.ToString().Split(';').Select(x => x.Trim()).Where(x => x.Length > 0).ToList() : new List<string>();
        }

        static Packet NewPacket(string cmd) {
            return new Packet { CommandText = cmd, Guid = Guid.NewGuid().ToString(), CreationTime = DateTime.Now };
        }

        string FreeGroup(string key) {
            string group = owners.Where(x => x.Value == key).Select(x => x.Key).FirstOrDefault()
                ?? connections.SelectMany(x => x.Interest).FirstOrDefault(x => !owners.ContainsKey(x))
                ?? Guid.NewGuid().ToString("N").Substring(0, 8);
            owners[group] = key;
            return group;
        }

        ClientState GroupState(string group) {
            if (connections.Any(x => x.LiveServer && x.Groups.Contains(group, StringComparer.OrdinalIgnoreCase))) return ClientState.Online;
            return owners.ContainsKey(group) ? ClientState.Offline : ClientState.NotFound;
        }

        ClientStateData StateOf(Connection c) {
            var mine = connections.Where(x => x.Key == c.Key).ToList();
            var groups = c.Interest.Concat(c.Groups).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            return new ClientStateData {
                ClientKeyState = mine.Any(x => x.Groups.Count + x.Interest.Count > 0) || owners.ContainsValue(c.Key) ? ClientState.Online : ClientState.NotFound,
                DestinationGroupsState = groups.ToDictionary(g => g, GroupState),
                DestinationGroupsStateValues = groups.ToDictionary(g => g, g => connections.FirstOrDefault(x => x.LiveServer && x.Groups.Contains(g, StringComparer.OrdinalIgnoreCase))?.StateValues ?? new Dictionary<string, object>()),
                ReregistrationRequired = !c.Registered
            };
        }

        // Called under sync: the packet gets the relay's and the receiver's state, then goes out on the callback.
        void Send(Connection to, Packet p) {
            p.ServerState = new ServerStateData { ServerName = "MirovikRelay", ServerVersion = GetType().Assembly.GetName().Version.ToString(), ServerState = "Online" };
            p.ClientsState = new Dictionary<string, ClientStateData> { { to.Key, StateOf(to) } };
            if (p.DestinationGroups == null || p.DestinationGroups.Count == 0) p.DestinationGroups = new List<string> { to.Key };
            string json = JsonConvert.SerializeObject(p);
            Task.Run(() => {
                try { to.Callback.OnReceivePacket(json); } catch (Exception ex) { Drop(to, ex); }
            });
        }

        void Drop(Connection c, Exception ex) {
            Log?.Invoke(string.Format("{0:HH:mm:ss} {1} dropped: {2}", DateTime.Now, c.Key, ex.Message));
            lock (sync) connections.Remove(c);
        }
    }

    static class Program
    {
        static int Main(string[] args) {
            if (args.Length < 1 || !int.TryParse(args[0], out int port)) {
                Console.Error.WriteLine("usage: MirovikRelay <port>");
                return 2;
            }
            var relay = new RelayStandIn { Log = Console.WriteLine };
            relay.Start(port);
            Console.WriteLine("Relay on " + relay.Url);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
