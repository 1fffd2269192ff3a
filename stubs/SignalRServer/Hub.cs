// Stand-in for the hub side of the SignalR 2 server (Microsoft.AspNet.SignalR.Core is not available here).
// Only the members PomHub names; the same names and shapes as the real library.
using System.Collections.Specialized;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Hubs;

namespace Microsoft.AspNet.SignalR
{
    public interface IRequest
    {
        NameValueCollection Headers { get; }
    }

    public class Request : IRequest
    {
        public NameValueCollection Headers { get; } = new NameValueCollection();
    }

    public interface IGroupManager
    {
        Task Add(string connectionId, string groupName);
        Task Remove(string connectionId, string groupName);
    }

    public abstract class Hub : IHub
    {
        public IHubConnectionContext<dynamic> Clients { get; set; }
        public HubCallerContext Context { get; set; }
        public IGroupManager Groups { get; set; }

        public virtual Task OnConnected() { return Task.FromResult(0); }
        public virtual Task OnReconnected() { return Task.FromResult(0); }
        public virtual Task OnDisconnected(bool stopCalled) { return Task.FromResult(0); }
        /// <summary>
        /// Does nothing in this stub; the real Hub's Dispose calls a protected virtual
        /// Dispose(bool) that hubs override to free what they hold.
        /// </summary>
        public void Dispose() { }
    }
}

namespace Microsoft.AspNet.SignalR.Hubs
{
    public interface IHub : System.IDisposable
    {
        HubCallerContext Context { get; set; }
        IHubConnectionContext<dynamic> Clients { get; set; }
        IGroupManager Groups { get; set; }
        Task OnConnected();
        Task OnReconnected();
        Task OnDisconnected(bool stopCalled);
    }

    public class HubCallerContext
    {
        public HubCallerContext(IRequest request, string connectionId)
        {
            Request = request;
            ConnectionId = connectionId;
        }

        public string ConnectionId { get; private set; }
        public IRequest Request { get; private set; }
    }

    public interface IClientProxy
    {
        Task Invoke(string method, params object[] args);
    }

    public interface IHubConnectionContext<T>
    {
        T All { get; }
        T Client(string connectionId);
        T Group(string groupName, params string[] excludeConnectionIds);
    }
}
