// Stand-in for the SignalR server's MapSignalR (Microsoft.AspNet.SignalR.Core, which no registry serves that these
// parts can take): MapSignalR() serves the hubs under /signalr and MapSignalR<T>(path) a persistent connection under
// path, over the long-polling transport (see PersistentConnection); other requests go on down the pipeline.
namespace Owin
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNet.SignalR;
    using Microsoft.AspNet.SignalR.Infrastructure;
    using Microsoft.Owin;

    public static class OwinExtensions
    {
        public static IAppBuilder MapSignalR(this IAppBuilder builder)
        {
            return Map(builder, "/signalr", HubDispatcher.Instance);
        }

        public static IAppBuilder MapSignalR<TConnection>(this IAppBuilder builder, string path)
            where TConnection : PersistentConnection
        {
            return Map(builder, path, ((ConnectionManager)GlobalHost.ConnectionManager).For(typeof(TConnection)));
        }

        private static IAppBuilder Map(IAppBuilder builder, string path, PersistentConnection connection)
        {
            path = path.TrimEnd('/');
            return builder.Use(new Func<IOwinContext, Func<Task>, Task>((context, next) =>
                context.Request.Path.StartsWith(path + "/", StringComparison.OrdinalIgnoreCase)
                    ? connection.ProcessRequest(context, context.Request.Path.Substring(path.Length + 1))
                    : next()));
        }
    }
}
