namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// The part of the Proxy that reports a CommErrorResponse.
    /// </summary>
    public enum FmsCommSource
    {
        Unknown,
        CloudProxy,
        ConnectorProxy,
        CloudProxyPlugins,
        SNMP,
        Agent,
        HttpProtocolTransport
    }
}
