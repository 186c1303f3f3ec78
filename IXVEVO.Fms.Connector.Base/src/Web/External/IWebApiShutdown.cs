/*
 * Exposes a cancellation token and a Stop call, and is disposable.
 */
using System;
using System.Threading;

namespace IXVEVO.Fms.Connector.Base.Web.External
{
    public interface IWebApiShutdown : IDisposable
    {
        CancellationToken Token { get; }

        void Stop();
    }
}
