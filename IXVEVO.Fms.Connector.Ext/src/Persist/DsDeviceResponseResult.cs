namespace IXVEVO.Fms.Connector.Ext.Persist
{
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Plugins;
    using IXVEVO.Fms.Common.Utility;

    /// <summary>
    /// Device Result
    /// </summary>
    public class DSDeviceResponseResult
    {
        /// <summary>
        /// Gets or sets DSDevice Information
        /// </summary>
        /// <value>
        /// DSDevice
        /// </value>
        public DSDevice DSDevice { get; set; }

        /// <summary>
        /// Gets or sets InternalDeviceResponse from device
        /// </summary>
        /// <value>
        /// InternalDeviceResponse
        /// </value>
        public DeviceComm.InternalDeviceResponse InternalDeviceResponse { get; set; }

        /// <summary>
        /// Gets Device Response
        /// </summary>
        public DeviceResponse DeviceResponse => this.InternalDeviceResponse?.Response;
    }

    /// <summary>
    /// Extension helpers for reading the outcome carried in a device response result.
    /// </summary>
    public static class DSDeviceResponseResultExtensions
    {
        public static bool IsFailedOrCanceledDeviceResponse(this DSDeviceResponseResult result)
        {
            // Every link in the chain is null-conditional, so a null result, response or state
            // gives a null status rather than an exception.
            DeviceResultStatus? resultStatus = result?.InternalDeviceResponse?.Response?.State?.Result.TryParse<DeviceResultStatus>();
            // A null or unparsable status compares unequal to both values, so it counts as not
            // failed.
            bool isFailedOrCancelled = resultStatus == DeviceResultStatus.Failed || resultStatus == DeviceResultStatus.Canceled;
            return isFailedOrCancelled;
        }
    }
}
