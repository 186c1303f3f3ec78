using System;

namespace IXVEVO.Fms.Common.Diagnostic
{
    /// <summary>
    /// A set of performance counters that can be reset and released.
    /// </summary>
    public interface IPerformanceCounterContainer : IDisposable
    {
        void ResetCounters();
    }
}
