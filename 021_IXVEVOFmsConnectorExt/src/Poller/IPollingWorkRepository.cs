namespace IXVEVO.Fms.Connector.Ext.Poller
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using IXVEVO.Fms.Common.Api.Proxy.Poller;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Utility;

    /// <summary>
    /// The public members of PollingWorkCache, its one implementation.
    /// </summary>
    public interface IPollingWorkRepository
    {
        Task SaveAsync( System.Collections.Generic.IEnumerable<PollingInstruction> pollingInstructions, bool resetState);
    }
}
