namespace IXVEVO.Fms.Connector.Base.Web
{
    /// <summary>
    /// An upgrade request the connector queues with the cloud
    /// (/ProxyAPI/v2/Connectors/{id}/Operations/UpgradeConnector); the connector fills in the
    /// version it runs.
    /// </summary>
    public class QueueUpgradeConnectorData
    {
        public string OriginalVersion { get; set; }
    }
}
