/*
 * Has the same token-and-Stop shape as IWebApiShutdown, for the web app.
 */
using System;
using System.Threading;

namespace IXVEVO.Fms.Connector.Base.Web
{
    public interface IWebAppShutdown : IDisposable
    {
        CancellationToken Token { get; }

        void Stop();
    }
}
