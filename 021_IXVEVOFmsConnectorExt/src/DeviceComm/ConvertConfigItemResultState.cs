namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    using IXVEVO.Fms.Common.Plugins;
    using DeviceResultCode = EapDeviceLib.DeviceResultCode;
    using DeviceResultReason = EapDeviceLib.DeviceResultReason;

    /// <summary>
    /// Converts the result of one MCO from EapDeviceLib into the state of its config item.
    /// </summary>
    public static class ConvertConfigItemResultState
    {
        /// <summary>
        /// A successful item is applied; any other code takes the same status and reason as a whole
        /// response with that code.
        /// </summary>
        public static ConfigItemResultState ToConfigItemResultState(DeviceResultCode resultCode, DeviceResultReason resultReason)
        {
            if (resultCode == DeviceResultCode.Success)
            {
                return new ConfigItemResultState { Status = ConfigItemResultStatus.Success, Reason = ConfigItemResultReason.Applied };
            }

            return new ConfigItemResultState
            {
                Status = ConvertDeviceResult.ToOverallConfigItemResultStatus(resultCode),
                Reason = ConvertDeviceResult.ToOverallConfigItemResultReason(resultCode, resultReason)
            };
        }
    }
}
