using System.Net;
using System.Net.Sockets;

namespace IXVEVO.Fms.Proxy.Snmp
{
    /// <summary>
    /// What this library's managers need of 035's DeviceAddress (built here beside this part).
    /// </summary>
    public partial class DeviceAddress
    {
        /// <summary>
        /// The local endpoint a manager binds for this device: any local address of the device's
        /// address family, any port.
        /// </summary>
        public IPEndPoint GetLocalEndpoint()
        {
            IPAddress address;
            bool isIPv6 = IPAddress.TryParse(HostAddress, out address) && address.AddressFamily == AddressFamily.InterNetworkV6;
            return new IPEndPoint(isIPv6 ? IPAddress.IPv6Any : IPAddress.Any, 0);
        }
    }
}
