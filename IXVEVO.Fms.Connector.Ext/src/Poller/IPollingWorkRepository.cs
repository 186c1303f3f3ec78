namespace IXVEVO.Fms.Connector.Ext.Poller
{
    using System.Threading.Tasks;
    using IXVEVO.Fms.Common.Api.Proxy.Poller;

    /// <summary>
    /// The public members of PollingWorkCache, its one implementation.
    /// </summary>
    public interface IPollingWorkRepository
    {
        Task SaveAsync( System.Collections.Generic.IEnumerable<PollingInstruction> pollingInstructions, bool resetState);
    }
}
