using System.Net.NetworkInformation;

namespace IXVEVO.Fms.Proxy.Snmp
{
  /// <summary>
  /// Ping-based reachability check over ICMP.
  /// </summary>
  public class IcmpClient : IIcmp
  {
    /// <summary>
    /// Pings the host and reports whether it replied.
    /// </summary>
    /// <param name="host">The host.</param>
    /// <param name="timeout">The timeout.</param>
    /// <returns>true if the host replied successfully.</returns>
    public bool Ping(string host, int timeout)
    {
      try
      {
        using (var ping = new Ping())
        {
          PingReply reply = ping.Send(host, timeout);
          return reply.Status == IPStatus.Success;
        }
      }
      catch (PingException)
      {
        return false;
      }
    }
  }
}
