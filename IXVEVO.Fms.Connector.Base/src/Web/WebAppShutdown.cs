/*
 * Cancellation signal for the web app: Stop cancels the token handed out through Token, and
 * Dispose releases the source. Token is captured at construction, so it stays readable after
 * Dispose. Stop does nothing once Dispose has set the source to null.
 */
using System;
using System.Threading;

namespace IXVEVO.Fms.Connector.Base.Web
{
    public class WebAppShutdown : IWebAppShutdown
    {
        private CancellationTokenSource cancellationTokenSource =
            new CancellationTokenSource();

        public WebAppShutdown()
        {
            Token = cancellationTokenSource.Token;
        }

        public CancellationToken Token { get; private set; }

        public void Stop()
        {
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Cancel();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (cancellationTokenSource != null)
                {
                    cancellationTokenSource.Dispose();
                    cancellationTokenSource = null;
                }
            }
        }
    }
}
