using System.Collections.ObjectModel;
using System.Net;

namespace IXVEVO.NordaVo.ManagementConsole.Client.Common
{
    /// <summary>
    /// This interface provides access to information about the client machine's network connections.
    /// </summary>
    public interface ILocalNetworkInfo
    {
        /// <summary>
        /// Gets the client machine's host name.
        /// </summary>
        string HostName { get; }

        /// <summary>
        /// Returns the first IPv4 address found for the local client machine.  Returns null if not found.
        /// </summary>
        IPAddress LocalIPv4Address { get; }

        /// <summary>
        /// Returns the list of IP addresses for the client machines.
        /// </summary>
        Collection<IPAddress> LocalIPAddresses { get; }

        /// <summary>
        /// Contains web proxy information for the OS.
        /// </summary>
        IWebProxy SystemWebProxy { get; }
    }
}
