/*
 * Selects the SNMPv3 authentication hash; SHA is the zero default.
 */
namespace IXVEVO.Fms.CommunicationLibrary.Snmp
{
    public enum SnmpV3AuthenticationAlgorithm
    {
        SHA = 0,
        MD5 = 1,
    }
}
