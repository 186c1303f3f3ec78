namespace IXVEVO.Fms.Connector.Ext.Web.SDA.Models
{
    using Newtonsoft.Json;

    /// <summary>
    /// Order fixes the JSON sequence as interval, url, method, then id.
    /// </summary>
    public class PollingConfiguration
    {
        [JsonProperty(Order = 4, PropertyName = "workRequestId")]
        public string WorkRequestId { get; set; }

        /// <summary>
        /// The unit of the interval is not set here.
        /// </summary>
        [JsonProperty(Order = 1, PropertyName = "workRequestInterval")]
        public int WorkRequestInterval { get; set; }

        [JsonProperty(Order = 3, PropertyName = "workRequestMethod")]
        public string WorkRequestMethod { get; set; }

        [JsonProperty(Order = 2, PropertyName = "workRequestUrl")]
        public string WorkRequestUrl { get; set; }
    }
}
