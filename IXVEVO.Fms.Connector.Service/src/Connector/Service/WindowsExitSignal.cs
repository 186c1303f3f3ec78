/*
 * Raises ProgramExit once after Ctrl+C, process exit or a Shutdown call. A background task blocks
 * on a manual-reset event that any of these sets.
 */
using System;
using System.Threading;

namespace IXVEVO.Fms.Connector.Service
{
    public class WindowsExitSignal : IExitSignal
    {
        public event EventHandler ProgramExit;
        private readonly ManualResetEventSlim resetEvent = new ManualResetEventSlim(false);

        public WindowsExitSignal()
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                AppDomain.CurrentDomain.ProcessExit += new EventHandler((sender, eventArgs) =>
                {
                    Shutdown();
                });

                Console.CancelKeyPress += new ConsoleCancelEventHandler((sender, eventArgs) =>
                {
                    Shutdown();
                    // Cancelling the key press keeps the process alive, so the waiting task can
                    // raise ProgramExit and the host can stop in order.
                    eventArgs.Cancel = true;
                });

                Console.WriteLine("Press CTRL-C to exit.");
                // Blocks until Shutdown sets the event. Because the event stays set, later calls
                // change nothing.
                this.resetEvent.Wait();
                ProgramExit?.Invoke(this, EventArgs.Empty);
            });
        }

        public void Shutdown()
        {
            this.resetEvent.Set();
        }
    }
}
