namespace IXVEVO.Fms.Connector.Ext.Web.SDA.Models
{
    using Newtonsoft.Json;

    /// <summary>
    /// Order places deviceId before connect in the serialized JSON.
    /// </summary>
    public class DeviceAcknowledgement
    {
        /// <summary>
        /// The setter is internal, so only this assembly can set the flag.
        /// </summary>
        [JsonProperty(Order = 2, PropertyName = "connect")]
        public bool Connect { get; internal set; }

        [JsonProperty(Order = 1, PropertyName = "deviceId")]
        public string DeviceId { get; set; }
    }
}
