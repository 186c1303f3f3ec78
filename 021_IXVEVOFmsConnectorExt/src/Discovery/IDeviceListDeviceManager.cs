namespace IXVEVO.Fms.Connector.Ext.Discovery
{
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Connector.Ext.Persist;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The public members of DeviceListDeviceManager, its one implementation.
    /// </summary>
    public interface IDeviceListDeviceManager
    {
        IReadOnlyCollection<string> GetMissing { get; }
        IReadOnlyCollection<string> GetFound { get; }
        void ResetFromDiscoveryRequest(DiscoveryRequest request);
        void UpdateFromDiscoveryResponse(DiscoveryResponse response);
    }
}
