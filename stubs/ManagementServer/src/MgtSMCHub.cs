// Stand-in for the management server's duplex hub (part of the stand-in server): the client service's duplex client
// connects to it with its instance id; the tester's POST Tester/Duplex sends a message to every connected client.
using Microsoft.AspNet.SignalR;
using System.Threading.Tasks;

namespace ManagementServer
{
    public class MgtSMCHub : Hub
    {
        internal static ManagementService Server { get; set; }

        public override Task OnConnected()
        {
            Server?.Record("MgtSMCHub connected instanceid=" + Context.QueryString["instanceid"]);
            return base.OnConnected();
        }

        public override Task OnDisconnected(bool stopCalled)
        {
            Server?.Record("MgtSMCHub disconnected instanceid=" + Context.QueryString["instanceid"]);
            return base.OnDisconnected(stopCalled);
        }

        public void FromClient(string instanceId, string message)
        {
            Server?.Record("MgtSMCHub FromClient " + instanceId + " " + message);
        }
    }
}
