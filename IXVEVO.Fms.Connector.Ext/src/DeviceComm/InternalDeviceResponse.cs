namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    using System.Collections.Generic;
    using IXVEVO.Fms.Common.Api.Proxy;

    /// <summary>
    /// The device response that goes back to the cloud, with what the device said about itself.
    /// </summary>
    public class InternalDeviceResponse
    {
        public DeviceResponse Response { get; set; }

        public InternalDeviceInformation Information { get; set; }

        public DeviceIdentifier DeviceIdentifier => Response?.DeviceIdentifier;

        public IEnumerable<ConfigItemResponse> ConfigItems => Response?.ConfigItems;
    }
}
