// Stand-in for the SignalR server's hub types (Microsoft.AspNet.SignalR.Core, which no registry serves that these parts
// can take): Hub, IGroupManager, and in Microsoft.AspNet.SignalR.Hubs IHub, HubCallerContext,
// IHubConnectionContext<T>, IHubCallerConnectionContext<T>, IHubActivator and HubDescriptor, with the members the parts
// call. HubDispatcher makes a hub for each call from a client (see OwinExtensions.MapSignalR).
namespace Microsoft.AspNet.SignalR
{
    using System.Threading.Tasks;
    using Microsoft.AspNet.SignalR.Hubs;

    public abstract class Hub : IHub
    {
        public IHubCallerConnectionContext<dynamic> Clients { get; set; }

        public HubCallerContext Context { get; set; }

        public IGroupManager Groups { get; set; }

        public virtual Task OnConnected()
        {
            return Task.CompletedTask;
        }

        public virtual Task OnDisconnected(bool stopCalled)
        {
            return Task.CompletedTask;
        }

        public virtual Task OnReconnected()
        {
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public interface IGroupManager
    {
    }
}

namespace Microsoft.AspNet.SignalR.Hubs
{
    using System;
    using System.Collections.Specialized;
    using System.Threading.Tasks;

    public interface IHub : IDisposable
    {
        IHubCallerConnectionContext<dynamic> Clients { get; set; }

        HubCallerContext Context { get; set; }

        IGroupManager Groups { get; set; }

        Task OnConnected();

        Task OnDisconnected(bool stopCalled);

        Task OnReconnected();
    }

    public class HubCallerContext
    {
        public HubCallerContext(string connectionId, NameValueCollection queryString)
        {
            this.ConnectionId = connectionId;
            this.QueryString = queryString;
        }

        public string ConnectionId { get; }

        public NameValueCollection QueryString { get; }
    }

    /// <summary>The clients of a hub: each T is a dynamic proxy whose method calls go to the clients' hub proxies.</summary>
    public interface IHubConnectionContext<T>
    {
        /// <summary>Every connection that named the hub when it connected.</summary>
        T All { get; }

        T Client(string connectionId);
    }

    public interface IHubCallerConnectionContext<T> : IHubConnectionContext<T>
    {
        /// <summary>The connection whose call or event is running.</summary>
        T Caller { get; }
    }

    public interface IHubActivator
    {
        IHub Create(HubDescriptor descriptor);
    }

    public class HubDescriptor
    {
        public string Name { get; set; }

        public Type HubType { get; set; }
    }
}
