/*
 * Pairs a discovered device with the internal device response for it. Response and information are
 * read through that internal response.
 */
using IXVEVO.Fms.Common.Api.Proxy;

namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    public class DiscoveredDeviceResponseResult
    {
        public DiscoveredDevice DiscoveredDevice { get; set; }
        public InternalDeviceResponse InternalDeviceResponse { get; set; }
        /// <summary>
        /// Both derived properties return null when InternalDeviceResponse is null.
        /// </summary>
        public DeviceResponse DeviceResponse
        {
            get
            {
                return InternalDeviceResponse?.Response;
            }
        }

        public InternalDeviceInformation DeviceInformation
        {
            get
            {
                return InternalDeviceResponse?.Information;
            }
        }
    }
}
