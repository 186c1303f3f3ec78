/*
 * Carries one read result: the converted variable and its SnmpOidType.
 */
using IXVEVO.Fms.CommunicationLibrary.NtwSnmpVariables;

namespace IXVEVO.Fms.CommunicationLibrary {
    public class SnmpGetResponse {

        public SnmpOidType ObjectIdentifierType { get; set; }

        public NtwSnmpVariable SnmpVariable { get; set; }
    }
}
