namespace IXVEVO.Fms.Proxy.Snmp
{
  /// <summary>
  /// Reachability check used to tell an unreachable host from one that ignores SNMP.
  /// </summary>
  public interface IIcmp
  {
    bool Ping(string host, int timeout);
  }
}
