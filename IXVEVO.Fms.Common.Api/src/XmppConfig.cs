namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// The XMPP server the Proxy logs on to, with its user, ports, keep-alive and back-off limits (minutes).
    /// </summary>
    public class XmppConfig
    {
        public string ServerHostname { get; set; }

        public XmppConfigJabberIDs JabberIDs { get; set; }

        public XmppConfigTcpPort[] TcpPorts { get; set; }

        public string WhiteSpaceInterval { get; set; }

        public string InitialXmppBackOffLimit { get; set; }

        public string MaxXmppBackOffLimit { get; set; }
    }
}
