namespace IXVEVO.Fms.Connector.Ext.Discovery
{
    using System.Threading.Tasks;
    using System.Threading;
    using System.Collections.Generic;
    using IXVEVO.Fms.Common.Api.Proxy;

    /// <summary>
    /// The public members of DiscoveryWorkExecutor, its one implementation.
    /// </summary>
    public interface IDiscoveryWorkExecutor
    {
        Task PerformHostNameDiscoveryWork(WorkType workType, IDictionary<string, string> correlationData, DiscoveryRequest request, CancellationToken cancelToken);
        /// <summary>
        /// Takes the token before the correlation data, unlike the method above.
        /// </summary>
        void HandleDiscoveryResponse(WorkType workType, CancellationToken cancelToken, IDictionary<string, string> callbackCorrelationData, DiscoveryResponse response);
    }
}
