// Stand-in for the SignalR server's GlobalHost, its dependency resolver and configuration (Microsoft.AspNet.SignalR.Core,
// which no registry serves that these parts can take). The resolver keeps the last factory registered for each type;
// the connection manager gives the hub and persistent connection contexts of the process.
namespace Microsoft.AspNet.SignalR
{
    using System;
    using System.Collections.Concurrent;
    using Microsoft.AspNet.SignalR.Configuration;
    using Microsoft.AspNet.SignalR.Infrastructure;

    public static class GlobalHost
    {
        public static IDependencyResolver DependencyResolver { get; set; } = new DefaultDependencyResolver();

        public static IConfigurationManager Configuration { get; } = new DefaultConfigurationManager();

        public static IConnectionManager ConnectionManager { get; } = new ConnectionManager();
    }

    public interface IDependencyResolver
    {
        object GetService(Type serviceType);

        void Register(Type serviceType, Func<object> activator);
    }

    public class DefaultDependencyResolver : IDependencyResolver
    {
        private readonly ConcurrentDictionary<Type, Func<object>> factories = new ConcurrentDictionary<Type, Func<object>>();

        public object GetService(Type serviceType)
        {
            return this.factories.TryGetValue(serviceType, out var activator) ? activator() : null;
        }

        public void Register(Type serviceType, Func<object> activator)
        {
            this.factories[serviceType] = activator;
        }
    }
}

namespace Microsoft.AspNet.SignalR.Configuration
{
    public interface IConfigurationManager
    {
        /// <summary>The largest WebSocket message taken in, in bytes; null for no limit.</summary>
        int? MaxIncomingWebSocketMessageSize { get; set; }
    }

    internal class DefaultConfigurationManager : IConfigurationManager
    {
        public int? MaxIncomingWebSocketMessageSize { get; set; } = 64 * 1024;
    }
}
