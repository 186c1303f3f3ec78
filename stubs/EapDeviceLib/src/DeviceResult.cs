// Stand-in for the device library EapDeviceLib: the result of a request at the device level, and
// the identity the library resolved from the device.
namespace EapDeviceLib
{
    public enum DeviceResultCode
    {
        Success,
        SuccessWithMinorError,
        SuccessWithDeviceCreated,
        Unavailable,
        BusyRetry,
        Failure,
        BadOperation,
        BadParameter,
        IncompatibleVersions,
        AccessDenied,
        InternalError,
        ReenterPinPartial,
        BadDevAddress,
        ConfigurationError,
        Cancelled,
        Error,
    }

    public enum DeviceResultReason
    {
        None,
        CommunicationTimeout,
        SupplyPlacedIncorrectly,
        MissingConfigInfo,
        DeviceIdentityMismatch,
    }

    /// <summary>The identity the device reported: model, serial number and MAC address (hex).</summary>
    public class ResolvedDeviceInformation
    {
        public string ModelName { get; set; }

        public string SerialNumber { get; set; }

        public string MacAddress { get; set; }
    }
}
