namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using IXVEVO.Fms.Common.Plugins;
    using IXVEVO.Fms.Common.Utility;

    /// <summary>
    /// The public members of EapMcoDeviceResponse, its one implementation.
    /// </summary>
    public interface IMcoDeviceResponse
    {
        string CorrelationData { get; set; }
        Dictionary<McoCommonLib.MCObjectModel.Mco, McoTranslation.Message.McoResponseResult> McoResponses { get; }
        EapDeviceLib.DeviceResultCode DeviceResultCode { get; set; }
        EapDeviceLib.DeviceResultReason DeviceResultReason { get; set; }
        StateDetailsDictionary Details { get; }
        McoTranslation.Message.MCInfo MCInfo { get; }
        EapDeviceLib.ResolvedDeviceInformation ResolvedDeviceInformation { get; set; }
    }
}
