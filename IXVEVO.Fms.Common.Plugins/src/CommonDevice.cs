/*
 * Serializable request and response shapes for a device operation. The request names the device,
 * the proxy to route through, the items and the credentials. The response reports status and
 * reason, with per-item results keyed by string.
 */
using System.Collections.Generic;

namespace IXVEVO.Fms.Common.Plugins
{
    [System.Serializable]
    public class CommonDeviceRequest
    {
        public DeviceId DeviceId { get; set; }

        public CloudProxyId ProxyId { get; set; }

        /// <summary>
        /// Unlike the response dictionary, this list has no default and stays null until a caller
        /// sets it.
        /// </summary>
        public List<DeviceItem> DeviceItems { get; set; }

        public DeviceCredentials DeviceCredentials { get; set; }

        public string DeviceHostName { get; set; }

        public string DeviceIPAddress { get; set; }

        public bool IsMVDevice { get; set; }
    }

    [System.Serializable]
    public class CommonDeviceResponse
    {
        public DeviceId DeviceId { get; set; }

        public CloudProxyId CloudConnectorId { get; set; }

        public DeviceResultStatus DeviceResultStatus { get; set; }

        public DeviceResultReason DeviceResultReason { get; set; }

        public SerializableDictionary<string, DeviceItemResponse> DeviceItemResponses { get; set; }

        /// <summary>
        /// Starts with an empty dictionary so that item results can be added without a null check.
        /// </summary>
        public CommonDeviceResponse()
        {
            DeviceItemResponses = new SerializableDictionary<string, DeviceItemResponse>();
        }
    }
}
