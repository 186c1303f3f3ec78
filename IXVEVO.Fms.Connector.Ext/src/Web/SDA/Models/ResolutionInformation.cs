namespace IXVEVO.Fms.Connector.Ext.Web.SDA.Models
{
    using System.Collections.Generic;

    using Newtonsoft.Json;

    /// <summary>
    /// Order fixes the JSON sequence as deviceId, model, managementContractId, protocols.
    /// </summary>
    public class ResolutionInformation
    {
        [JsonProperty(Order = 1, PropertyName = "deviceId")]
        public string DeviceId { get; set; }

        [JsonProperty(Order = 3, PropertyName = "managementContractId")]
        public string ManagementContractId { get; set; }

        [JsonProperty(Order = 2, PropertyName = "model")]
        public string Model { get; set; }

        [JsonProperty(Order = 4, PropertyName = "protocols")]
        public ICollection<string> Protocols { get; set; }
    }
}
