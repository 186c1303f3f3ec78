using System;
using System.Threading;

namespace IXVEVO.Fms.Connector.Base.Web.External
{
    public class WebApiShutdown : IWebApiShutdown
    {
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        public WebApiShutdown()
        {
            // The token is captured once at construction; consumers observe Stop through it.
            this.Token = cancellationTokenSource.Token;
        }

        public CancellationToken Token { get; private set; }

        /// <summary>
        /// Dispose construct.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Indicate main process that it should stop.
        /// </summary>
        public void Stop()
        {
            // After Dispose the source is null, so Stop does nothing instead of throwing
            // ObjectDisposedException.
            this.cancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Dispose cancellation token if owner.
        /// </summary>
        /// <param name="disposing">True if process is disposing on construct.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The null check makes repeated Dispose calls harmless.
                if (this.cancellationTokenSource != null)
                {
                    this.cancellationTokenSource.Dispose();
                    this.cancellationTokenSource = null;
                }
            }
        }
    }
}
