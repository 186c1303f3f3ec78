/*
 * Carries the connector's identity, which only this assembly may assign.
 */
using System;

namespace IXVEVO.Fms.Connector.Base
{
    public class ConnectorProperties : IConnectorProperties
    {
        public Guid ConnectorId { get; internal set; }
    }
}
