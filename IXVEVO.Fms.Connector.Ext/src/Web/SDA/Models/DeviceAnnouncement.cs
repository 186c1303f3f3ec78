namespace IXVEVO.Fms.Connector.Ext.Web.SDA.Models
{
    using System.Collections.Generic;

    using Newtonsoft.Json;

    /// <summary>
    /// Order fixes the JSON field sequence: manufacturer, model, serialNumber,
    /// managementContractId, supportedProtocols, serialNumberSnmpPdu, hostName.
    /// </summary>
    public class DeviceAnnouncement
    {
        [JsonProperty(Order = 7, PropertyName = "hostName")]
        public string HostName { get; set; }

        [JsonProperty(Order = 4, PropertyName = "managementContractId")]
        public string ManagementContractId { get; set; }

        [JsonProperty(Order = 1, PropertyName = "manufacturer")]
        public string Manufacturer { get; set; }

        [JsonProperty(Order = 2, PropertyName = "model")]
        public string Model { get; set; }

        [JsonProperty(Order = 3, PropertyName = "serialNumber")]
        public string SerialNumber { get; set; }

        /// <summary>
        /// The JSON name differs from the property name; serializing with the property name would
        /// not match this field.
        /// </summary>
        [JsonProperty(Order = 6, PropertyName = "serialNumberSnmpPdu")]
        public string SerialNumberSnmp { get; set; }

        [JsonProperty(Order = 5, PropertyName = "supportedProtocols")]
        public ICollection<string> SupportedProtocols { get; set; }
    }
}
