namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using EapDeviceLib;
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Plugins;
    using IXVEVO.Fms.Common.Utility;
    using IXVEVO.Fms.Connector.Base;
    using McoTranslation.Message;
    using McoTranslation.RequestHandler;
    using DeviceResultReason = IXVEVO.Fms.Common.Plugins.DeviceResultReason;

    /// <summary>
    /// The public members of EapDeviceManagerWrapper, its one implementation.
    /// </summary>
    public interface IEapDeviceManager
    {
        Task<InternalDeviceResponse> SubmitAsync(InternalDeviceRequest request, bool performDeviceVerification, CancellationToken cancelToken);
        Task<InternalDeviceResponse> SubmitAsync(DeviceRequest request, OcvStatus ocvStatus, CancellationToken cancelToken, bool performDeviceVerification);
    }
}
