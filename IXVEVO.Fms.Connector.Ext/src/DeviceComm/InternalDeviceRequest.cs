namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    using System.Collections.Generic;
    using IXVEVO.Fms.Common.Api.Proxy;

    /// <summary>
    /// A device request as it travels inside the connector, with the OCV status of the device it is for.
    /// </summary>
    public class InternalDeviceRequest
    {
        public DeviceRequest DeviceRequest { get; set; }

        public OcvStatus OcvStatus { get; set; }

        public DeviceIdentifier DeviceIdentifier => DeviceRequest?.DeviceIdentifier;

        public IEnumerable<ConfigItem> ConfigItems => DeviceRequest?.ConfigItems;
    }
}
