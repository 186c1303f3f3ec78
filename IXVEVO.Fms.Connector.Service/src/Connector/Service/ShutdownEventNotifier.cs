/*
 * Turns the platform exit signal into an awaitable task. The constructor subscribes to
 * ProgramExit, the exit event completes Notification with its arguments, and Dispose unsubscribes.
 */
using System;
using System.Threading.Tasks;

namespace IXVEVO.Fms.Connector.Service
{
    public class ShutdownEventNotifier : IDisposable
    {
        private readonly TaskCompletionSource<EventArgs> completionSource;
        /// <summary>
        /// Each notifier gets its own signal, whose constructor starts a background wait
        /// immediately.
        /// </summary>
        private readonly IExitSignal exitSignal = ExitSignalFactory.Create();

        public ShutdownEventNotifier()
        {
            this.completionSource = new TaskCompletionSource<EventArgs>();
            this.exitSignal.ProgramExit += this.OnEvent;
        }

        public void OnEvent(object sender, EventArgs args)
        {
            this.completionSource.SetResult(args);
        }

        /// <summary>
        /// This task completes once, so awaiting it after the exit already fired returns at once.
        /// </summary>
        public Task<EventArgs> Notification => this.completionSource.Task;

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool isDisposing)
        {
            if (isDisposing && this.exitSignal != null)
            {
                this.exitSignal.ProgramExit -= OnEvent;
            }
        }
    }
}
