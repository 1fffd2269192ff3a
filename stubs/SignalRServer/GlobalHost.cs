// Stand-in for the connection side of the SignalR 2 server (Microsoft.AspNet.SignalR.Core is not available here).
// Keeps each hub's connections and groups; a message to a client goes through HubContext.Send, which the
// host that owns the transport sets (without one, messages are dropped).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Hubs;
using Microsoft.AspNet.SignalR.Infrastructure;

namespace Microsoft.AspNet.SignalR
{
    public interface IHubContext
    {
        IHubConnectionContext<dynamic> Clients { get; }
        IGroupManager Groups { get; }
    }

    public static class GlobalHost
    {
        public static IConnectionManager ConnectionManager { get; } = new ConnectionManager();
    }
}

namespace Microsoft.AspNet.SignalR.Infrastructure
{
    public interface IConnectionManager
    {
        IHubContext GetHubContext<T>() where T : IHub;
        IHubContext GetHubContext(string hubName);
    }

    public class ConnectionManager : IConnectionManager
    {
        readonly ConcurrentDictionary<string, HubContext> hubs = new ConcurrentDictionary<string, HubContext>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The hub name here is always the type's own name, and a HubName attribute is ignored,
        /// unlike SignalR, where that attribute sets the name.
        /// </summary>
        public IHubContext GetHubContext<T>() where T : IHub { return GetHubContext(typeof(T).Name); }

        /// <summary>
        /// Any name gets a context here, created on first use, unlike SignalR, which throws for a
        /// name that is not a known hub.
        /// </summary>
        public IHubContext GetHubContext(string hubName) { return hubs.GetOrAdd(hubName, n => new HubContext()); }
    }

    public class HubContext : IHubContext, IHubConnectionContext<object>, IGroupManager
    {
        readonly ConcurrentDictionary<string, ConcurrentDictionary<string, byte>> groups = new ConcurrentDictionary<string, ConcurrentDictionary<string, byte>>();

        public ConcurrentDictionary<string, byte> Connections { get; } = new ConcurrentDictionary<string, byte>();
        /// <summary>(connectionId, method, args): delivers one call to one client.</summary>
        public Func<string, string, object[], Task> Send { get; set; }

        public IHubConnectionContext<dynamic> Clients { get { return this; } }
        public IGroupManager Groups { get { return this; } }

        public object All { get { return new ClientProxy(this, () => Connections.Keys); } }
        public object Client(string connectionId) { return new ClientProxy(this, () => new[] { connectionId }); }
        public object Group(string groupName, params string[] excludeConnectionIds)
        {
            return new ClientProxy(this, () => groups.TryGetValue(groupName, out var g) ? g.Keys.Except(excludeConnectionIds) : Enumerable.Empty<string>());
        }

        public Task Add(string connectionId, string groupName)
        {
            groups.GetOrAdd(groupName, n => new ConcurrentDictionary<string, byte>())[connectionId] = 0;
            return Task.FromResult(0);
        }

        public Task Remove(string connectionId, string groupName)
        {
            if (groups.TryGetValue(groupName, out var g)) g.TryRemove(connectionId, out _);
            return Task.FromResult(0);
        }

        /// <summary>Forgets a closed connection and its group memberships.</summary>
        public void RemoveConnection(string connectionId)
        {
            Connections.TryRemove(connectionId, out _);
            foreach (var g in groups.Values) g.TryRemove(connectionId, out _);
        }

        internal Task Invoke(IEnumerable<string> connectionIds, string method, object[] args)
        {
            var send = Send;
            if (send == null) return Task.FromResult(0);
            return Task.WhenAll(connectionIds.ToList().Select(id => send(id, method, args)));
        }
    }

    /// <summary>Turns a dynamic call such as <c>Clients.Group(g).Packet(s)</c> into Invoke("Packet", s).</summary>
    public class ClientProxy : DynamicObject, IClientProxy
    {
        readonly HubContext context;
        readonly Func<IEnumerable<string>> targets;

        public ClientProxy(HubContext context, Func<IEnumerable<string>> targets)
        {
            this.context = context;
            this.targets = targets;
        }

        public Task Invoke(string method, params object[] args) { return context.Invoke(targets(), method, args); }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            result = Invoke(binder.Name, args);
            return true;
        }
    }
}
