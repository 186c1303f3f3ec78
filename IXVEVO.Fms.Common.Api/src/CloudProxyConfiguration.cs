namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// The server's answer to a registration: the connector's id, the key it authenticates with
    /// and, where given, the key local API callers must present.
    /// </summary>
    public class CloudProxyConfiguration
    {
        public string CloudProxyID { get; set; }

        public byte[] AuthenticationKey { get; set; }

        public string ProxyApiKey { get; set; }

        public XmppConfig XmppConfig { get; set; }
    }
}
