namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    using IXVEVO.Fms.Common.Plugins;
    using McoTranslation.Message;

    /// <summary>
    /// Converts the result of one MCO from the device library into the state of its config item,
    /// choosing only status/reason pairs that ConfigItemResultState ranks.
    /// </summary>
    public static class ConvertConfigItemResultState
    {
        public static ConfigItemResultState ToConfigItemResultState(McoResultCode resultCode, McoResultReason resultReason)
        {
            // Success and Cancelled depend on the code alone; the reason is read only for other
            // codes.
            switch (resultCode)
            {
                case McoResultCode.Success:
                    return Create(ConfigItemResultStatus.Success, ConfigItemResultReason.Applied);
                case McoResultCode.Cancelled:
                    return Create(ConfigItemResultStatus.Canceled, ConfigItemResultReason.UserCanceled);
            }

            switch (resultReason)
            {
                case McoResultReason.UnsupportedItem:
                // A device that lacks the item and one that rejects it both give NotSupported.
                case McoResultReason.NotPresent:
                    return Create(ConfigItemResultStatus.NotSupported, ConfigItemResultReason.NotSupported);
                case McoResultReason.CommunicationTimeout:
                    return Create(ConfigItemResultStatus.Failed, ConfigItemResultReason.TimedOut);
                case McoResultReason.InvalidValue:
                    return Create(ConfigItemResultStatus.Failed, ConfigItemResultReason.InvalidValue);
                // Any reason not listed, including values added to McoResultReason later, becomes
                // Failed/DeviceError.
                default:
                    return Create(ConfigItemResultStatus.Failed, ConfigItemResultReason.DeviceError);
            }
        }

        /// <summary>
        /// A new instance per call, so a caller can change its state without affecting others.
        /// </summary>
        private static ConfigItemResultState Create(ConfigItemResultStatus status, ConfigItemResultReason reason)
        {
            return new ConfigItemResultState { Status = status, Reason = reason };
        }
    }
}
