namespace IXVEVO.Fms.Common.Plugins
{
    /// <summary>
    /// Contains the details about the activation process.
    /// </summary>
    public enum DeviceActivationStatus
    {
        /// <summary>
        /// The device is active.
        /// </summary>
        Active = 0,

        /// <summary>
        /// The serial number is invalid
        /// </summary>
        InvalidSerialNumber = 1,

        /// <summary>
        /// The device may or may not be in inventory. But it is unsupported model
        /// </summary>
        UnsupportedModel = 2,

        /// <summary>
        /// Device is hidden by the user
        /// </summary>
        UserHidden  = 3
    }
}
