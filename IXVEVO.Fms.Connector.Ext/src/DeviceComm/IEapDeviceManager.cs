namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    using System.Threading;
    using System.Threading.Tasks;
    using IXVEVO.Fms.Common.Api.Proxy;

    /// <summary>
    /// The public members of EapDeviceManagerWrapper, its one implementation.
    /// </summary>
    public interface IEapDeviceManager
    {
        Task<InternalDeviceResponse> SubmitAsync(InternalDeviceRequest request, bool performDeviceVerification, CancellationToken cancelToken);
        /// <summary>
        /// The token comes before the verification flag here, the reverse of the overload above.
        /// </summary>
        Task<InternalDeviceResponse> SubmitAsync(DeviceRequest request, OcvStatus ocvStatus, CancellationToken cancelToken, bool performDeviceVerification);
    }
}
