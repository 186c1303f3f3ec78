/*
 * Implements IUdpClientFactory by returning a new UdpClientWrapper on every call.
 */
namespace IXVEVO.Fms.Proxy.Snmp
{
    public class UdpClientFactory : IUdpClientFactory
    {
        public IUdpClient CreateUdpClient()
        {
            return new UdpClientWrapper();
        }
    }
}
