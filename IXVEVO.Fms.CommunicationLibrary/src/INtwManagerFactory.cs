/*
 * Declares creation of a protocol manager for each SNMP version, bound to a local endpoint: v1 and
 * v2c take a community string, v3 takes a credential.
 */
using System.Net;

namespace IXVEVO.Fms.CommunicationLibrary {
   
    public interface INtwManagerFactory {
        INtwSnmpProtocolManager GetVersion1Manager(string community, IPEndPoint localEndPoint);
        INtwSnmpProtocolManager GetVersion2CManager(string community, IPEndPoint localEndPoint);
        INtwSnmpProtocolManager GetVersion3Manager(SnmpV3Credential version3Credential, IPEndPoint localEndPoint);
    }
}
