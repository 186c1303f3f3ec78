/*
 * Exposes the connector id as a read-only Guid.
 */
using System;

namespace IXVEVO.Fms.Connector.Base
{
    public interface IConnectorProperties
    {
        Guid ConnectorId { get; }
    }
}
