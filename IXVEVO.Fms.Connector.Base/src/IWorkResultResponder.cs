/*
 * A connector module that accepts WorkResult objects through a synchronous PostResult call.
 */
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Base
{
    public interface IWorkResultResponder : IConnectorModule
    {
        void PostResult(WorkResult workResult);
    }
}
