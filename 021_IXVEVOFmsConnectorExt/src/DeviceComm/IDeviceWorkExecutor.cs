namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Plugins;
    using IXVEVO.Fms.Common.Utility;

    /// <summary>
    /// The public members of DeviceWorkExecutor, its one implementation.
    /// </summary>
    public interface IDeviceWorkExecutor
    {
        Task<DeviceResponse> PerformDeviceWork(DeviceRequest request, CancellationToken cancelToken);
    }
}
