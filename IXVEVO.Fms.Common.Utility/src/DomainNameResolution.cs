using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace IXVEVO.Fms.Common.Utility
{
    /// <summary>
    /// Looks up a host name's addresses through the system resolver.
    /// </summary>
    public interface IDomainNameResolution
    {
        Task<IPAddress[]> RetrieveIPAddressesAsync(string hostName);

        /// <summary>
        /// The host's first address (IPv4 before IPv6) as text; null when the name doesn't resolve.
        /// </summary>
        Task<string> RetrieveIPAddressAsync(string hostName);

        /// <summary>
        /// The name DNS gives for the address; null when there is none.
        /// </summary>
        Task<string> RetrieveHostNameAsync(string ipAddress);
    }

    public class DomainNameResolution : IDomainNameResolution
    {
        public Task<IPAddress[]> RetrieveIPAddressesAsync(string hostName)
        {
            return Dns.GetHostAddressesAsync(hostName);
        }

        public async Task<string> RetrieveIPAddressAsync(string hostName)
        {
            try
            {
                var addresses = await Dns.GetHostAddressesAsync(hostName);
                var address = addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses.FirstOrDefault();
                return address?.ToString();
            }
            catch (SocketException)
            {
                return null;
            }
        }

        public async Task<string> RetrieveHostNameAsync(string ipAddress)
        {
            try
            {
                return (await Dns.GetHostEntryAsync(ipAddress)).HostName;
            }
            catch (SocketException)
            {
                return null;
            }
        }
    }
}
