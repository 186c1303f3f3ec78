/*
 * Selects the SNMPv3 privacy cipher; DES is the zero default.
 */
namespace IXVEVO.Fms.CommunicationLibrary.Snmp {
    public enum SnmpV3PrivacyAlgorithm {
        DES = 0,
        TripleDES = 1,
        AES = 2,
        AES128 = 3,
        AES192 = 4,
        AES256 = 5
    }
}
