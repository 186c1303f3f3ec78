using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace IXVEVO.Fms.CommunicationLibrary.Icmp
{
    /// <summary>
    /// Tells whether a host answers ping, with a fresh ping for each check.
    /// </summary>
    public class IcmpClient : IIcmp
    {
        private readonly IPingProvider pingProvider = new PingProvider();

        public bool Ping(string host, int timeout)
        {
            try
            {
                using (var ping = pingProvider.CreatePing())
                {
                    return ping.Send(host, timeout).Status == IPStatus.Success;
                }
            }
            catch (PingException)
            {
                return false;
            }
            catch (SocketException)
            {
                // A host that cannot be resolved does not answer: Mono throws this where .NET wraps it in PingException.
                return false;
            }
        }
    }
}
