/*
 * Exposes a connector's status and configuration read-only and its web proxy information
 * read-write.
 */
using IXVEVO.Fms.Common.Api.Proxy;

namespace IXVEVO.Fms.Connector.Base
{
    public interface ICloudConnector
    {
        ConnectorStatus ConnectorStatus { get; }
        CloudProxyIdentification Configuration { get; }
        WebProxyInformation WebProxyInformation { get; set; }
    }
}
