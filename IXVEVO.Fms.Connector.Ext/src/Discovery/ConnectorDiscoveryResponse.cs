/*
 * Plain data holder pairing a discovery's id, start time and type with the proxy API's discovery
 * response.
 */
using System;

namespace IXVEVO.Fms.Connector.Ext.Discovery
{
    public class ConnectorDiscoveryResponse
    {
        public Guid DiscoveryId { get; set; }

        public DateTime Initiated { get; set; }

        public DiscoveryType DiscoveryType { get; set; }

        public Common.Api.Proxy.DiscoveryResponse Response { get; set; }
    }
}
