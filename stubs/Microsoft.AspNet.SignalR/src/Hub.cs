// Stand-in for the SignalR server's hub types (Microsoft.AspNet.SignalR.Core, which no registry serves that these parts
// can take): Hub, IGroupManager, and in Microsoft.AspNet.SignalR.Hubs IHub, HubCallerContext,
// IHubCallerConnectionContext<T>, IHubActivator and HubDescriptor, with the members the parts call. Nothing here
// connects clients (see OwinExtensions.MapSignalR), so a hub is only made and called by the code itself.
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

    public interface IHubCallerConnectionContext<T>
    {
        T Caller { get; }

        T Client(string connectionId);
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
