namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Plugins;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Utility;
    using McoCommonLib.MCObjectModel;
    using McoTranslation.Message;
    using System;
    using System.Linq;
    using EapDeviceLib;
    using Ext.Snmp;

    /// <summary>
    /// The public members of McoRequestBuilder, its one implementation.
    /// </summary>
    public interface IMcoRequestBuilder
    {
        DeviceAccess BuildDeviceAccess(DeviceRequest deviceRequest);
        McoDeviceRequest BuildMcoDeviceRequest(DeviceRequest deviceRequest, bool doDeviceVerification);
        McoDeviceRequest BuildMcoDeviceRequest(InternalDeviceRequest request, bool performDeviceVerification);
    }
}
