/*
 * Reports the local host name, its IPv4 address, the collection of local IP addresses and the
 * system web proxy.
 */
using System.Collections.ObjectModel;
using System.Net;

namespace IXVEVO.Fms.Connector.Base
{
    public interface ILocalNetworkInfo
    {
        string HostName { get; }

        IPAddress LocalIPv4Address { get; }

        Collection<IPAddress> LocalIPAddresses { get; }

        IWebProxy SystemWebProxy { get; }
    }
}
