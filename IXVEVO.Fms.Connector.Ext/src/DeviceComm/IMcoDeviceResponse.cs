namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    using System.Collections.Generic;
    using IXVEVO.Fms.Common.Plugins;

    /// <summary>
    /// The public members of EapMcoDeviceResponse, its one implementation.
    /// </summary>
    public interface IMcoDeviceResponse
    {
        string CorrelationData { get; set; }
        /// <summary>
        /// Get-only: through this interface the dictionary can be filled but not replaced.
        /// </summary>
        Dictionary<McoCommonLib.MCObjectModel.Mco, McoTranslation.Message.McoResponseResult> McoResponses { get; }
        EapDeviceLib.DeviceResultCode DeviceResultCode { get; set; }
        EapDeviceLib.DeviceResultReason DeviceResultReason { get; set; }
        StateDetailsDictionary Details { get; }
        McoTranslation.Message.MCInfo MCInfo { get; }
        EapDeviceLib.ResolvedDeviceInformation ResolvedDeviceInformation { get; set; }
    }
}
