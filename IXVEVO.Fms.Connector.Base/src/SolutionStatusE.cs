namespace IXVEVO.Fms.Connector.Base
{
    /// <summary>
    /// Status texts of the server log messages that report why a solution's work failed.
    /// </summary>
    public static class SolutionStatusE
    {
        public const string DeviceManagerTimeout = "DeviceManagerTimeout";
        public const string DeviceCacheMissingDevice = "DeviceCacheMissingDevice";
        public const string GetDeviceCredentialsException = "GetDeviceCredentialsException";
    }

    /// <summary>
    /// Result texts of those server log messages.
    /// </summary>
    public static class SolutionResultE
    {
        public const string Success = "Success";
        public const string Failed = "Failed";
    }
}
