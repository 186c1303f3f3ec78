/*
 * Common lifecycle of a connector module: an asynchronous start, a synchronous stop, a status
 * value and disposal.
 */
using System;
using System.Threading.Tasks;

using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Base
{
    public interface IConnectorModule : IDisposable
    {
        ConnectorModuleStatus Status { get; }

        Task StartAsync();

        void Stop();
    }
}
