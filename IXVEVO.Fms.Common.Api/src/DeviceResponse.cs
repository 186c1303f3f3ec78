using System.Collections.Generic;
using System.Linq;
using IXVEVO.Fms.Common.Plugins;

namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// A device's answer sent to the cloud (a list of them is documented by the local API).
    /// </summary>
    public class DeviceResponse
    {
        public DeviceIdentifier DeviceIdentifier { get; set; }

        public State State { get; set; }

        public IEnumerable<ConfigItemResponse> ConfigItems { get; set; }

        public List<string> PerformanceMetrics { get; set; }

        public string OcvStatus { get; set; }

        public static DeviceResponse CreateCanceledResponse(DeviceIdentifier deviceIdentifier)
        {
            return Create(deviceIdentifier, DeviceResultStatus.Canceled, DeviceResultReason.UserCanceled);
        }

        public static DeviceResponse CreateFailedResponse(DeviceIdentifier deviceIdentifier)
        {
            return Create(deviceIdentifier, DeviceResultStatus.Failed, DeviceResultReason.InternalError);
        }

        public bool IsCanceled()
        {
            return State?.ResultAsEnum() == DeviceResultStatus.Canceled;
        }

        public bool IsSuccessResponse()
        {
            return State.IsSuccess();
        }

        public long? GetDeviceId()
        {
            return DeviceIdentifier?.DeviceIdentity?.DeviceId;
        }

        /// <summary>
        /// The response as it may leave the connector: without the device's IP address when the
        /// connector is set not to expose it.
        /// </summary>
        public DeviceResponse CreateIPAddressSuppressedResponse(bool suppressIPAddress)
        {
            if (!suppressIPAddress)
            {
                return this;
            }

            var response = (DeviceResponse)MemberwiseClone();
            response.DeviceIdentifier = DeviceIdentifier?.WithoutIPAddress();
            return response;
        }

        private static DeviceResponse Create(DeviceIdentifier deviceIdentifier, DeviceResultStatus status, DeviceResultReason reason)
        {
            return new DeviceResponse
            {
                DeviceIdentifier = deviceIdentifier,
                State = new State { Result = status.ToString(), Reason = reason.ToString() },
                ConfigItems = Enumerable.Empty<ConfigItemResponse>(),
                PerformanceMetrics = new List<string>()
            };
        }
    }
}
