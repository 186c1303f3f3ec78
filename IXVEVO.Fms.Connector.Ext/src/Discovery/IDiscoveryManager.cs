namespace IXVEVO.Fms.Connector.Ext.Discovery
{
    using System;
    using System.Collections.Generic;
    using IXVEVO.Fms.Common.Api.Proxy;

    /// <summary>
    /// The public members of DiscoveryManager, its one implementation.
    /// </summary>
    public interface IDiscoveryManager
    {
        /// <summary>
        /// The Start methods return Guid?, so callers must handle a null result.
        /// </summary>
        Guid? Start(DiscoveryRequest request);
        Guid? StartScheduled(IDictionary<string, string> correlationData, DiscoveryRequest request, Action<IDictionary<string, string>, DiscoveryResponse> callback);
        Guid? Start(IDictionary<string, string> correlationData, DiscoveryRequest request, Action<IDictionary<string, string>, DiscoveryResponse> callback);
        IDictionary<Guid, ConnectorDiscoveryResponse> GetLocalJobs();
        IDictionary<Guid, DiscoveryResponse> GetCloudJobs();
        DiscoveryRequest InitializeLocalDiscoveryRequest();
        /// <summary>
        /// Jobs can be cancelled by long job id or by local Guid job id.
        /// </summary>
        void Cancel(long jobId);
        void Cancel(Guid localJobId);
        void StopAllDiscoveriesForever();
        void Dispose();
    }
}
