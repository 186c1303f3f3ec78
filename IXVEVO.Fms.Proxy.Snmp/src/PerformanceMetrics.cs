using System.Diagnostics;

namespace IXVEVO.Fms.Proxy.Snmp
{
  public class PerformanceMetrics : IPerformanceMetrics
  {
    public PerformanceMetrics()
        : base()
    {
      // Both timers start stopped; the client starts and stops them per attempt.
      PingTimer = new Stopwatch();
      ResponseTimer = new Stopwatch();
    }

    public int Attempts { get; set; }

    public bool PingReply { get; set; }

    public Stopwatch PingTimer { get; private set; }

    public Stopwatch ResponseTimer { get; private set; }
  }
}
