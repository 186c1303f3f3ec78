using System;
using System.Threading.Tasks;
using System.Threading;

namespace IXVEVO.Fms.Common.Core
{
    /// <summary>
    /// Long-running monitor; the token-source overload lets callers share cancellation with other
    /// work.
    /// </summary>
    public interface IMonitorTask:IDisposable
    {
        /// <summary>
        /// start task to monitor.
        /// </summary>
        Task StartAsync(CancellationTokenSource cancellationTokenSource);

        /// <summary>
        /// start task to monitor.
        /// </summary>
        Task StartAsync();

        /// <summary>
        /// cancel
        /// </summary>
        void Cancel();

        /// <summary>
        /// whether monitor is running or not
        /// </summary>
        bool IsRunning();
    }
}
