using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace IXVEVO.Fms.Connector.Monitor.Certificate
{
    /// <summary>
    /// The subject alternative names of the connector certificate: the addresses that devices
    /// reach this machine on (the unicast addresses of its interfaces that are up, loopback and
    /// link-local left out).
    /// </summary>
    internal class NetworkSubjectAlternativeNamesResolver : ISubjectAlternativeNamesResolver
    {
        public IEnumerable<string> Resolve()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(networkInterface => networkInterface.OperationalStatus == OperationalStatus.Up)
                .SelectMany(networkInterface => networkInterface.GetIPProperties().UnicastAddresses)
                .Select(unicast => unicast.Address)
                .Where(address => !IPAddress.IsLoopback(address) && !address.IsIPv6LinkLocal &&
                                  (address.AddressFamily == AddressFamily.InterNetwork || address.AddressFamily == AddressFamily.InterNetworkV6))
                .Select(address => address.ToString())
                .Distinct()
                .ToList();
        }
    }
}
