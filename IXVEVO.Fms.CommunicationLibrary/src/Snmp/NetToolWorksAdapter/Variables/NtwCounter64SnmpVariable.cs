/*
 * Holds an SNMP Counter64 reading as an adapter variable with an OID and a ulong value. The
 * constructor is private, so instances come only from the two Create methods. One converts a
 * library variable after checking its type; the other builds a variable from an OID and a boxed
 * value. Both route the value through the Value setter, which accepts only a ulong.
 */
using System;
using NetToolWorks.Snmp;

namespace IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter.Variables
{
    public class NtwCounter64SnmpVariable : NtwSnmpVariable
    {
        private ulong itsValue;

        private NtwCounter64SnmpVariable()
        {
        }

        public override SnmpOidType SnmpOidType
        {
            get
            {
                return SnmpOidType.Counter64;
            }
        }

        public override object Value
        {
            get
            {
                return itsValue;
            }

            set
            {
                // Only a boxed ulong passes; a boxed long or uint fails this conversion and
                // throws, even for a value such as 5.
                var val = value as ulong?;
                if (val == null)
                {
                    throw new ArgumentException("Value must be of type uint64Value", "value");
                }
                itsValue = val.Value;
            }
        }

        internal static NtwCounter64SnmpVariable Create(SnmpVariable snmpVariable)
        {
            // Rejects any library variable not typed Counter64 before it is cast to the derived
            // counter class.
            if (snmpVariable.Type != SnmpVariableType.Counter64)
            {
                throw new ArgumentException("Invalid SNMP variable type", "snmpVariable");
            }
            var snmpVar = snmpVariable.GetDerivedInstance<SnmpCounter64Variable>();
            return new NtwCounter64SnmpVariable
            {
                ObjectIdentifier = snmpVar.ObjectIdentifier,
                Value = snmpVar.Value,
            };
        }

        /// <summary>
        /// Has no type check of its own; the Value setter rejects anything but a boxed ulong.
        /// </summary>
        internal static NtwCounter64SnmpVariable Create(string oid, object unsignedLong)
        {
            return new NtwCounter64SnmpVariable
            {
                ObjectIdentifier = oid,
                Value = unsignedLong,
            };
        }
    }
}
