/*
 * Raises ProgramExit when the process receives SIGTERM, SIGINT or SIGUSR1, waiting on a background
 * task started by the constructor.
 */
using System;
using Mono.Unix;
using Mono.Unix.Native;
using System.Threading.Tasks;

namespace IXVEVO.Fms.Connector.Service
{
    public class UnixExitSignal : IExitSignal
    {
        public event EventHandler ProgramExit;
        private readonly UnixSignal[] signals = new UnixSignal[]
        {
            new UnixSignal(Signum.SIGTERM),
            new UnixSignal(Signum.SIGINT),
            new UnixSignal(Signum.SIGUSR1)
        };

        public UnixExitSignal()
        {
            Task.Factory.StartNew(() =>
            {
                UnixSignal.WaitAny(signals);
                // This runs after a single WaitAny, so the event fires at most once. Handlers
                // attached later are never called.
                this.ProgramExit?.Invoke(this, EventArgs.Empty);
            });
        }
    }
}
