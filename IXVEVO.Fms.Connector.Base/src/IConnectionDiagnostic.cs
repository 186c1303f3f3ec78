namespace IXVEVO.Fms.Connector.Base
{
    /// <summary>
    /// A diagnostic of the connection to the cloud service (ConnectorDiagnostics.ConnectionTest).
    /// </summary>
    public interface IConnectionDiagnostic : IDiagnostic
    {
    }

    /// <summary>
    /// A diagnostic of the connector's own configuration.
    /// </summary>
    public interface IConfigurationDiagnostic : IDiagnostic
    {
    }
}
