// Stand-in for the SignalR server's MapSignalR (Microsoft.AspNet.SignalR.Core, which no registry serves that these
// parts can take). It maps no endpoint: SignalR's wire protocol is not here, so requests under /signalr go on down the
// pipeline (404 unless something else answers), and no client reaches a hub. The activator registered in
// GlobalHost.DependencyResolver stays there.
namespace Owin
{
    public static class OwinExtensions
    {
        public static IAppBuilder MapSignalR(this IAppBuilder builder)
        {
            return builder;
        }
    }
}
