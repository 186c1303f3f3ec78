using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;

namespace IXVEVO.Fms.Connector.Base.SDA
{
    /// <summary>
    /// The clients of the IMainHub that the container makes (SignalR sets them only on the hubs it makes for a
    /// client's call): the SDA routes relay a request to an agent by its connection id through them. Outside a
    /// client's call there is no caller.
    /// </summary>
    internal sealed class MainHubClients : IHubCallerConnectionContext<object>
    {
        private readonly IHubConnectionContext<dynamic> clients = GlobalHost.ConnectionManager.GetHubContext<MainHub>().Clients;

        public object All => this.clients.All;

        public object Caller => null;

        public object Client(string connectionId)
        {
            return this.clients.Client(connectionId);
        }
    }
}
