/*
 * Delegate type for callbacks that receive a new ConnectorStatus and return nothing.
 */
using IXVEVO.Fms.Common.Api.Proxy;

namespace IXVEVO.Fms.Connector.Base
{
    public delegate void SetConnectorStatus(ConnectorStatus status);
}
