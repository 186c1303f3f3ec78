/*
 * Reports the local machine's network facts: its host name, an IPv4 address, the collection of
 * local IP addresses and the system web proxy.
 */
namespace IXVEVO.Fms.Proxy.Common
{
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Net;

    public interface ILocalNetworkInfo
    {
        string HostName { get; }

        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Pv")]
        IPAddress LocalIPv4Address { get; }

        Collection<IPAddress> LocalIPAddresses { get; }

        IWebProxy SystemWebProxy { get; }
    }
}
