/*
 * Pairs an OID to read with the SnmpOidType the caller expects for it.
 */
using IXVEVO.Fms.CommunicationLibrary.Snmp;

namespace IXVEVO.Fms.CommunicationLibrary {
    public class SnmpGetRequest {

        public string ObjectIdentifier { get; set; }

        public SnmpOidType ObjectIdentifierType { get; set; }
    }
}
