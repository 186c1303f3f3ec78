using IXVEVO.Fms.Proxy.Common;

namespace IXVEVO.Fms.Proxy.Snmp
{
  /// <summary>
  /// Each Create returns a new client sharing the same logger, UDP factory and ICMP client.
  /// </summary>
  public class SnmpClientFactory: ISnmpClientFactory
  {
    private ICloudProxyAuditLogger log;
    private IUdpClientFactory udpClientFactory;
    private IIcmp icmpClient;

    /// <summary>
    /// Nothing is checked here; null dependencies make the SnmpClient constructor throw on Create.
    /// </summary>
    public SnmpClientFactory(ICloudProxyAuditLogger log, IUdpClientFactory udpClientFactory, IIcmp icmpClient)
    {
      this.log = log;
      this.udpClientFactory = udpClientFactory;
      this.icmpClient = icmpClient;
    }

    public ISnmp Create()
    {
      return new SnmpClient(this.log, this.udpClientFactory, this.icmpClient);
    }
  }
}
