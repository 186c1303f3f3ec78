/*
 * Abstract base for the adapter variables: a settable OID shared by all, with the type tag and
 * boxed value defined per subclass.
 */
using System;
using IXVEVO.Fms.CommunicationLibrary.Snmp;

namespace IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter.Variables
{
    public abstract class NtwSnmpVariable : ISnmpVariable
    {
        public String ObjectIdentifier { get; set; }
        public abstract SnmpOidType SnmpOidType { get;  }
        public abstract Object Value { get; set; }
    }
}
