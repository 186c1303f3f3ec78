namespace IXVEVO.Fms.Common.Api.Proxy
{
    using System.Xml.Serialization;

    /// <summary>
    /// A cloud discovery request: start or cancel, with its auto and IP-range items.
    /// </summary>
    public class Discovery
    {
        [XmlElement("AutoDiscovery", typeof(AutoDiscovery))]
        [XmlElement("IPRangeDiscovery", typeof(IPRangeDiscovery))]
        public object[] Items { get; set; }

        public DiscoveryOperationType OperationType { get; set; }

        public int WorkItemId { get; set; }

        public string DiscoveryUpdatesUri { get; set; }

        public int DevicesPerResult { get; set; }
    }
}
