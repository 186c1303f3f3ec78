namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// The connector status as the local status API reads and writes it.
    /// </summary>
    public class ConnectorStatusResource
    {
        public ConnectorStatus Status { get; set; }
    }
}
