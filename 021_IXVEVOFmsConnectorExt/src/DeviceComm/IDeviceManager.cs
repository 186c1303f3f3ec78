namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Utility;
    using IXVEVO.Fms.Common.Utility.Limiters;
    using IXVEVO.Fms.Connector.Base;
    using IXVEVO.Fms.Connector.Ext.Credentials;
    using IXVEVO.Fms.Connector.Ext.Persist;
    using IXVEVO.Fms.Common.Plugins;

    /// <summary>
    /// The public members of DeviceManager, its one implementation.
    /// </summary>
    public interface IDeviceManager
    {
        Task<InternalDeviceResponse> SubmitAsync(DeviceRequest request, OcvStatus ocvStatus, DSDevice dsDevice, CancellationToken cancelToken);
        Task<InternalDeviceResponse> SubmitAsync(DeviceRequest request, OcvStatus ocvStatus, DSDevice dsDevice, bool performDeviceVerification, CancellationToken cancelToken);
    }
}
