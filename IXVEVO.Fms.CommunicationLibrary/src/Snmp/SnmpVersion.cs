/*
 * Identifies SNMP versions; timeouts under Version2C are re-sent as Version1.
 */
namespace IXVEVO.Fms.CommunicationLibrary.Snmp {
    public enum SnmpVersion {
        Version1 = 0,
        Version2C = 1,
        Version3 = 2,
    }
}
