namespace IXVEVO.Fms.Connector.Ext.Discovery
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.DirectoryServices.ActiveDirectory;
    using System.Linq;
    using System.Threading;
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Utility;
    using IXVEVO.Fms.Connector.Base;
    using IXVEVO.Fms.Connector.Ext.Credentials;
    using IXVEVO.Fms.Connector.Ext.DeviceComm;
    using IXVEVO.IndependentDiscovery;

    /// <summary>
    /// The public members of DiscoveryManager, its one implementation.
    /// </summary>
    public interface IDiscoveryManager
    {
        Guid? Start(DiscoveryRequest request);
        Guid? StartScheduled(IDictionary<string, string> correlationData, DiscoveryRequest request, Action<IDictionary<string, string>, DiscoveryResponse> callback);
        Guid? Start(IDictionary<string, string> correlationData, DiscoveryRequest request, Action<IDictionary<string, string>, DiscoveryResponse> callback);
        IDictionary<Guid, ConnectorDiscoveryResponse> GetLocalJobs();
        IDictionary<Guid, DiscoveryResponse> GetCloudJobs();
        DiscoveryRequest InitializeLocalDiscoveryRequest();
        void Cancel(long jobId);
        void Cancel(Guid localJobId);
        void StopAllDiscoveriesForever();
        void Dispose();
    }
}
