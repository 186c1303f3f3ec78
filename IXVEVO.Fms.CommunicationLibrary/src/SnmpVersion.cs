/*
 * Names the three SNMP versions a protocol manager reports through VersionType.
 */
namespace IXVEVO.Fms.CommunicationLibrary {
    public enum SnmpVersion {Version1,Version2C,Version3}
}
