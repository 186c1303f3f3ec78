/*
 * Wraps a TcpListener bound to all local IPv4 interfaces on a fixed port so the device listener
 * can drive it through ITcpListener. Start must be called before accepting. StopListener ends
 * listening, which makes a pending accept end with an exception.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace IXVEVO.Fms.Connector.Ext.DeviceAnnouncementListener
{
    public class TcpListenerWrapper : ITcpListener
    {
        private readonly TcpListener listener;

        private const int DEVICE_ANNOUNCEMENT_LISTENER_PORT = 3329;

        public TcpListenerWrapper()
        {
            listener = new TcpListener(IPAddress.Any, DEVICE_ANNOUNCEMENT_LISTENER_PORT);
        }

        public async Task<TcpClient> AcceptTcpClientAsync()
        {
            return await listener.AcceptTcpClientAsync();
        }

        public void Start()
        {
            listener.Start();
        }

        public void StopListener()
        {
            listener.Stop();
        }
    }
}
