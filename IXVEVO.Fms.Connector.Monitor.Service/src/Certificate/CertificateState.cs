namespace IXVEVO.Fms.Connector.Monitor.Certificate
{
    /// <summary>
    /// The state of a connector certificate, as the validator finds it.
    /// </summary>
    public enum CertificateState
    {
        Valid,
        Invalid,
        DoesNotExist,
        NotInstalled = DoesNotExist
    }
}
