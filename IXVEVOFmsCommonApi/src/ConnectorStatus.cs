namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// The connector's state towards the cloud service, as published to the local UI and modules.
    /// </summary>
    public enum ConnectorStatus
    {
        NotConnected,
        InitialState,
        Connected,
        NilRegistration,
        WaitingForRegistration,
        InvalidKey,
        ProxyAuthRequired,
        CommunicationError,
        DelayConnectionBecauseServerDown,
        CertificateRevoked,
        NotInitialized,
        Ready,

        // The modules that wait for the Connector to come online (device cache, polling settings)
        // filter on Online; the Connector sets Connected.
        Online = Connected
    }
}
