using System.Net;
using System.Threading.Tasks;

namespace IXVEVO.Fms.Common.Utility
{
    /// <summary>
    /// Looks up a host name's addresses through the system resolver.
    /// </summary>
    public interface IDomainNameResolution
    {
        Task<IPAddress[]> RetrieveIPAddressesAsync(string hostName);
    }

    public class DomainNameResolution : IDomainNameResolution
    {
        public Task<IPAddress[]> RetrieveIPAddressesAsync(string hostName)
        {
            return Dns.GetHostAddressesAsync(hostName);
        }
    }
}
