namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    using System.Threading;
    using System.Threading.Tasks;
    using IXVEVO.Fms.Common.Api.Proxy;

    /// <summary>
    /// The public members of DeviceWorkExecutor, its one implementation.
    /// </summary>
    public interface IDeviceWorkExecutor
    {
        Task<DeviceResponse> PerformDeviceWork(DeviceRequest request, CancellationToken cancelToken);
    }
}
