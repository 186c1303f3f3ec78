using System.Net;
using System.Net.Sockets;

namespace IXVEVO.Fms.CommunicationLibrary
{
    /// <summary>
    /// The device a request goes to, by host name or address.
    /// </summary>
    public class DeviceAddress
    {
        public string HostAddress { get; set; }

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
