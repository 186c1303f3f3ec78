namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Connector.Ext.Persist;

    /// <summary>
    /// The public members of DeviceCache, its one implementation.
    /// </summary>
    public interface IDeviceCache
    {
        Task<DSDeviceResponseResult> ResolveDeviceAsync(DeviceIdentifier identifier, CancellationToken cancelToken);
        /// <summary>
        /// Only this overload takes the entitle flag.
        /// </summary>
        Task<DSDeviceResponseResult> ResolveDeviceAsync(DeviceIdentifier identifier, bool entitle, CancellationToken cancelToken);
        Task<DSDeviceResponseResult> ResolveDeviceAsync(long deviceId, CancellationToken cancelToken);
        /// <summary>
        /// Of the two UpdateDevice overloads, only the credentials-request one reports a bool.
        /// </summary>
        void UpdateDevice(CacheDevice device);
        bool UpdateDevice(DeviceCredentialsRequest updateRequest, DSDevice dsDevice);
        Task UpdateDevicesAsync();
        void PopulateCacheFromDatabase();
        IEnumerable<CacheDevice> GetDevices();
        void PublishUpdateDeviceCacheEvent();
    }
}
