namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    using System.Threading;
    using System.Threading.Tasks;
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Connector.Ext.Persist;

    /// <summary>
    /// The public members of DeviceManager, its one implementation.
    /// </summary>
    public interface IDeviceManager
    {
        Task<InternalDeviceResponse> SubmitAsync(DeviceRequest request, OcvStatus ocvStatus, DSDevice dsDevice, CancellationToken cancelToken);
        /// <summary>
        /// The overload above plus a flag for device verification.
        /// </summary>
        Task<InternalDeviceResponse> SubmitAsync(DeviceRequest request, OcvStatus ocvStatus, DSDevice dsDevice, bool performDeviceVerification, CancellationToken cancelToken);
    }
}
