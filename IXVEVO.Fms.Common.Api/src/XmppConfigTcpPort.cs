namespace IXVEVO.Fms.Common.Api.Proxy
{
    using System.Xml.Serialization;

    public class XmppConfigTcpPort
    {
        /// <summary>
        /// [XmlText] puts the port in the element's text rather than in a child element, and it is
        /// kept as a string.
        /// </summary>
        [XmlText]
        public string Value { get; set; }
    }
}
