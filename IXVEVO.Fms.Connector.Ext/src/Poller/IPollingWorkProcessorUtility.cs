namespace IXVEVO.Fms.Connector.Ext.Poller
{
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Connector.Ext.Persist;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// The public members of PollingWorkProcessorUtility, its one implementation.
    /// </summary>
    public interface IPollingWorkProcessorUtility
    {
        /// <summary>
        /// Correlation data is a concrete Dictionary here, not an IDictionary.
        /// </summary>
        Task<DeviceResponse> SubmitAsync(DeviceRequest request, DSDevice dsDevice, Dictionary<string, string> correlationData, CancellationToken cancelToken);
        /// <summary>
        /// Asynchronous, so deciding on a retry can wait on storage.
        /// </summary>
        Task<bool> ShouldRetryWork(DeviceResponse response, OverdueDevicePollingWork work);
        Task<DSDeviceResponseResult> GetDeviceAsync(OverdueDevicePollingWork overdueWork, CancellationToken cancelToken);
        DeviceRequest CreateDeviceRequest(OverdueDevicePollingWork item, DSDevice dsDevice);
        Task ProcessDeviceResponse(OverdueDevicePollingWork overdueWork, DeviceResponse response);
    }
}
