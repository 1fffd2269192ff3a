// Stand-in for the HTTP side of a SignalR 2 server in an Owin self host (WebApp.Start(url, app => app.MapSignalR())):
// an HttpListener on <url>signalr/... that speaks the SignalR 2 protocol to the real .NET client. Like the real server
// it takes the request kind from the path's end (negotiate, connect, reconnect, poll, start, send, abort, ping).
// Only the longPolling transport is served; any other is refused with 400 ("Unknown transport"), as a server without
// it does, so the client's automatic transport falls back to long polling (negotiate says TryWebSockets=false).
// Hubs are found by class name among the loaded IHub types; calls reach them through send ({H,M,A,I} -> {I,R} or
// {I,E}), hub->client calls ({H,M,A}) queue per connection and go out with the next poll. OnConnected fires on
// connect, OnReconnected on reconnect (also for a poll with a token this host does not hold, e.g. after its restart, as
// a server that can read the token takes it), OnDisconnected(true) on abort and (false) when a connection has not
// polled for DisconnectTimeout. The hub's Context.Request.Headers are those of the request that caused the call.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Hubs;
using Microsoft.AspNet.SignalR.Infrastructure;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.AspNet.SignalR.Hosting
{
    public sealed class SignalRHost : IDisposable
    {
        static readonly ConcurrentDictionary<string, Type> hubTypes = new ConcurrentDictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        readonly HttpListener listener = new HttpListener();
        readonly ConcurrentDictionary<string, Connection> connections = new ConcurrentDictionary<string, Connection>();
        readonly Timer sweep;

        /// <summary>
        /// Twenty seconds here; the real server's ConnectionTimeout, which is how long a poll is
        /// held open, defaults to 110 seconds.
        /// </summary>
        public TimeSpan PollTimeout { get; set; } = TimeSpan.FromSeconds(20);
        public TimeSpan DisconnectTimeout { get; set; } = TimeSpan.FromSeconds(30);
        /// <summary>The base address, e.g. http://127.0.0.1:8080/ (the hubs are at its "signalr/").</summary>
        public string Url { get; private set; }

        SignalRHost(string url)
        {
            Url = url.TrimEnd('/') + "/";
            listener.Prefixes.Add(Url + "signalr/");
            sweep = new Timer(_ => Sweep(), null, 5000, 5000);
        }

        public static SignalRHost Start(string url)
        {
            var host = new SignalRHost(url);
            host.listener.Start();
            Task.Run(() => host.Listen()); // off the caller's synchronization context
            return host;
        }

        public void Dispose()
        {
            sweep.Dispose();
            try { listener.Close(); } catch (Exception) { }
            foreach (var c in connections.Values) Forget(c);
        }

        async Task Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                var _ = Task.Run(() => Handle(context));
            }
        }

        async Task Handle(HttpListenerContext context)
        {
            var request = context.Request;
            int status = 200;
            string body;
            try
            {
                string path = request.Url.AbsolutePath.TrimEnd('/');
                string kind = path.Substring(path.LastIndexOf('/') + 1).ToLowerInvariant();
                Connection c = null;
                if (request.QueryString["connectionToken"] != null)
                {
                    connections.TryGetValue(request.QueryString["connectionToken"], out c);
                    if (c != null) { c.Headers = new NameValueCollection(request.Headers); c.LastSeen = DateTime.UtcNow; }
                }
                if (kind == "negotiate") body = Negotiate(request, path);
                else if (kind == "ping") body = "{\"Response\":\"pong\"}";
                else if (request.QueryString["transport"] != "longPolling") { status = 400; body = "Protocol error: Unknown transport."; }
                else if (kind == "reconnect" || kind == "poll")
                {
                    // A token this host does not hold (e.g. after its restart) comes back as a reconnection.
                    bool known = c != null;
                    if (!known)
                        c = Register(new Connection { Id = request.QueryString["connectionToken"], Headers = new NameValueCollection(request.Headers), LastSeen = DateTime.UtcNow,
                            LastId = long.TryParse(request.QueryString["messageId"], out long id) ? id : 0 }, request.QueryString["connectionData"]);
                    body = await Poll(c, kind == "reconnect" || !known, request.QueryString["messageId"]);
                }
                else if (c == null) { status = 400; body = "Unrecognized connection token."; }
                else if (kind == "connect") body = await Connect(c, request.QueryString["connectionData"]);
                else if (kind == "start") body = "{\"Response\":\"started\"}";
                else if (kind == "send") body = await Send(c, ReadForm(request)["data"]);
                else if (kind == "abort") { await Close(c, true); body = ""; }
                else { status = 400; body = "Protocol error: Unknown request."; }
            }
            catch (Exception ex)
            {
                status = 500;
                body = ex.Message;
            }
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = status == 200 ? "application/json; charset=UTF-8" : "text/plain; charset=UTF-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception) { }
        }

        string Negotiate(HttpListenerRequest request, string path)
        {
            // The token here is the bare connection id. The real server hands out a protected
            // token that also carries the user, and refuses one it cannot unprotect.
            var c = new Connection { Id = Guid.NewGuid().ToString(), Headers = new NameValueCollection(request.Headers), LastSeen = DateTime.UtcNow };
            connections[c.Id] = c;
            // KeepAliveTimeout is null, so the client runs no keep-alive check. The real server
            // sends keep-alives every 10 seconds by default.
            return JsonConvert.SerializeObject(new
            {
                Url = path.Substring(0, path.LastIndexOf('/')),
                ConnectionToken = c.Id,
                ConnectionId = c.Id,
                KeepAliveTimeout = (double?)null,
                DisconnectTimeout = DisconnectTimeout.TotalSeconds,
                ConnectionTimeout = PollTimeout.TotalSeconds,
                TryWebSockets = false,
                ProtocolVersion = request.QueryString["clientProtocol"] ?? "1.5",
                TransportConnectTimeout = 5.0,
                LongPollDelay = 0.0
            });
        }

        async Task<string> Connect(Connection c, string connectionData)
        {
            Register(c, connectionData);
            foreach (var type in c.Hubs) await Fire(type, c, hub => hub.OnConnected());
            return Take(c, true);
        }

        Connection Register(Connection c, string connectionData)
        {
            var names = string.IsNullOrEmpty(connectionData) ? new List<string>() : JArray.Parse(connectionData).Select(x => (string)x["Name"] ?? (string)x["name"]).ToList();
            c.Hubs = names.Select(ResolveHub).ToList();
            foreach (var type in c.Hubs)
            {
                var hubContext = (HubContext)GlobalHost.ConnectionManager.GetHubContext(type.Name);
                string hubName = type.Name;
                hubContext.Send = (id, method, args) => Deliver(hubName, id, method, args);
                hubContext.Connections[c.Id] = 0;
            }
            c.Connected = true;
            connections[c.Id] = c;
            return c;
        }

        async Task<string> Poll(Connection c, bool reconnect, string messageId)
        {
            if (!c.Connected) return "{\"D\":1}";
            if (reconnect)
                foreach (var type in c.Hubs) await Fire(type, c, hub => hub.OnReconnected());
            long after;
            if (!long.TryParse(messageId, out after)) after = -1;
            DateTime deadline = DateTime.UtcNow + PollTimeout;
            Interlocked.Increment(ref c.Polls);
            try
            {
                while (c.Connected)
                {
                    lock (c.Messages)
                    {
                        c.Messages.RemoveAll(m => m.Key <= after);
                        if (c.Messages.Count > 0) break;
                    }
                    TimeSpan left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero) break;
                    await c.Signal.WaitAsync(left);
                }
            }
            finally
            {
                Interlocked.Decrement(ref c.Polls);
                c.LastSeen = DateTime.UtcNow;
            }
            return c.Connected ? Take(c, false) : "{\"D\":1}";
        }

        static string Take(Connection c, bool initialize)
        {
            var result = new JObject();
            lock (c.Messages)
            {
                result["C"] = c.LastId.ToString();
                if (initialize) result["S"] = 1;
                result["M"] = new JArray(c.Messages.Select(m => m.Value));
            }
            return result.ToString(Formatting.None);
        }

        Task Deliver(string hubName, string connectionId, string method, object[] args)
        {
            Connection c;
            if (connections.TryGetValue(connectionId, out c) && c.Connected)
            {
                lock (c.Messages)
                    c.Messages.Add(new KeyValuePair<long, JObject>(++c.LastId, new JObject { ["H"] = hubName, ["M"] = method, ["A"] = JArray.FromObject(args ?? new object[0]) }));
                c.Signal.Release();
            }
            return Task.FromResult(0);
        }

        async Task<string> Send(Connection c, string data)
        {
            var invocation = JObject.Parse(data);
            Type type = ResolveHub((string)invocation["H"]);
            string name = (string)invocation["M"];
            var args = invocation["A"] as JArray ?? new JArray();
            var method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.DeclaringType != typeof(Hub) && m.DeclaringType != typeof(object) && !m.IsSpecialName
                    && string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == args.Count);
            var reply = new JObject { ["I"] = invocation["I"] };
            if (method == null)
            {
                reply["E"] = string.Format("'{0}' method could not be resolved.", name);
                return reply.ToString(Formatting.None);
            }
            try
            {
                object result = null;
                await Fire(type, c, hub =>
                {
                    var parameters = method.GetParameters().Select((p, i) => args[i].ToObject(p.ParameterType)).ToArray();
                    result = method.Invoke(hub, parameters);
                    return result as Task ?? Task.FromResult(0);
                });
                if (method.ReturnType.IsGenericType && method.ReturnType.GetGenericTypeDefinition() == typeof(Task<>))
                    result = method.ReturnType.GetProperty("Result").GetValue(result);
                if (method.ReturnType != typeof(void) && method.ReturnType != typeof(Task))
                    reply["R"] = result == null ? JValue.CreateNull() : JToken.FromObject(result);
            }
            catch (Exception ex)
            {
                // The hub's own exception text always goes back to the client. The real server
                // sends it only with detailed errors enabled, and otherwise sends a generic
                // invocation error.
                reply["E"] = (ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex).Message;
            }
            return reply.ToString(Formatting.None);
        }

        async Task Close(Connection c, bool stopCalled)
        {
            if (c.Connected)
                foreach (var type in c.Hubs)
                {
                    try { await Fire(type, c, hub => hub.OnDisconnected(stopCalled)); }
                    catch (Exception) { }
                }
            Forget(c);
        }

        void Forget(Connection c)
        {
            Connection removed;
            connections.TryRemove(c.Id, out removed);
            c.Connected = false;
            foreach (var type in c.Hubs)
                ((HubContext)GlobalHost.ConnectionManager.GetHubContext(type.Name)).RemoveConnection(c.Id);
            c.Signal.Release();
        }

        void Sweep()
        {
            foreach (var c in connections.Values.Where(x => x.Polls == 0 && DateTime.UtcNow - x.LastSeen > DisconnectTimeout).ToList())
                Close(c, false).Wait();
        }

        /// <summary>A new hub instance per call, as SignalR makes one.</summary>
        static async Task Fire(Type type, Connection c, Func<IHub, Task> call)
        {
            var hubContext = GlobalHost.ConnectionManager.GetHubContext(type.Name);
            using (var hub = (IHub)Activator.CreateInstance(type))
            {
                var request = new Request();
                request.Headers.Add(c.Headers);
                hub.Context = new HubCallerContext(request, c.Id);
                hub.Clients = hubContext.Clients;
                hub.Groups = hubContext.Groups;
                await call(hub);
            }
        }

        /// <summary>
        /// Matches only the class name. The real server also takes a HubName attribute's name, and
        /// this stub ignores that attribute.
        /// </summary>
        static Type ResolveHub(string name)
        {
            Type type = hubTypes.GetOrAdd(name ?? "", n => AppDomain.CurrentDomain.GetAssemblies().SelectMany(a =>
            {
                try { return a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
            }).FirstOrDefault(t => typeof(IHub).IsAssignableFrom(t) && !t.IsAbstract && string.Equals(t.Name, n, StringComparison.OrdinalIgnoreCase)));
            if (type == null)
            {
                hubTypes.TryRemove(name ?? "", out type);
                throw new InvalidOperationException(string.Format("'{0}' Hub could not be resolved.", name));
            }
            return type;
        }

        static NameValueCollection ReadForm(HttpListenerRequest request)
        {
            var form = new NameValueCollection();
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                foreach (var pair in reader.ReadToEnd().Split('&'))
                {
                    int eq = pair.IndexOf('=');
                    if (eq > 0) form[WebUtility.UrlDecode(pair.Substring(0, eq))] = WebUtility.UrlDecode(pair.Substring(eq + 1));
                }
            return form;
        }

        sealed class Connection
        {
            public string Id;
            public List<Type> Hubs = new List<Type>();
            public NameValueCollection Headers;
            public DateTime LastSeen;
            public volatile bool Connected;
            public int Polls;
            public long LastId;
            public readonly List<KeyValuePair<long, JObject>> Messages = new List<KeyValuePair<long, JObject>>();
            public readonly SemaphoreSlim Signal = new SemaphoreSlim(0);
        }
    }
}
