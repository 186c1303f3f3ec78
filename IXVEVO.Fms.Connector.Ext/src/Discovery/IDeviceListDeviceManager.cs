namespace IXVEVO.Fms.Connector.Ext.Discovery
{
    using IXVEVO.Fms.Common.Api.Proxy;
    using System.Collections.Generic;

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
