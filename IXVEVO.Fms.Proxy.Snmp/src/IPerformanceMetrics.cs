using System.Diagnostics;

namespace IXVEVO.Fms.Proxy.Snmp
{
  /// <summary>
  /// Timing and attempt counters kept across one SNMP request.
  /// </summary>
  public interface IPerformanceMetrics
  {
    Stopwatch PingTimer { get; }
    Stopwatch ResponseTimer { get; }
    
    int Attempts { get; set; }
    
    bool PingReply { get; set; }
  }
}
