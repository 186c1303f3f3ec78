/*
 * Creates protocol managers for SNMP versions 1 and 2c from a community and for version 3 from
 * credentials, each bound to a local endpoint.
 */
using System.Net;

namespace IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter
{
    internal interface INtwManagerFactory
    {
        ISnmpProtocolManager GetVersion1Manager(string community, IPEndPoint localEndPoint);

        ISnmpProtocolManager GetVersion2CManager(string community, IPEndPoint localEndPoint);

        ISnmpProtocolManager GetVersion3Manager(SnmpV3Credential version3Credential, IPEndPoint localEndPoint);
    }
}
