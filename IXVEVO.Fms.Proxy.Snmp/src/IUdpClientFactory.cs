/*
 * Declares creation of IUdpClient instances behind an interface, implemented by UdpClientFactory.
 */
namespace IXVEVO.Fms.Proxy.Snmp
{
    public interface IUdpClientFactory
    {
        IUdpClient CreateUdpClient();
    }
}
