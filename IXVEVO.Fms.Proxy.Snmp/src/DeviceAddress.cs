using System.Net.Sockets;

namespace IXVEVO.Fms.Proxy.Snmp
{
  /// <summary>
  /// Host plus the address family to use when reaching it.
  /// </summary>
  public partial class DeviceAddress
  {
    public string HostAddress { get; set; }

    public AddressFamily AddressFamily { get; set; }
  }
}
