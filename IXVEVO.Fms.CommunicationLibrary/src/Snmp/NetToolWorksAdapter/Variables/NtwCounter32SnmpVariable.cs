/*
 * Holds an SNMP Counter32 reading as an adapter variable with an OID and a uint value. The
 * constructor is private, so instances come only from the two Create methods. One converts a
 * library variable after checking its type; the other builds a variable from an OID and a boxed
 * value. Both pass the value through the Value setter, which accepts only a uint.
 */
using System;
using NetToolWorks.Snmp;

namespace IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter.Variables
{
    public class NtwCounter32SnmpVariable : NtwSnmpVariable
    {
        private uint itsValue;

        private NtwCounter32SnmpVariable()
        {
        }

        public override SnmpOidType SnmpOidType
        {
            get
            {
                return SnmpOidType.Counter32;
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
                // Only a boxed uint passes; a boxed int 5 or long 5 gives null here and throws, so
                // callers must pass 5u.
                var val = value as uint?;
                if (val == null)
                {
                    throw new ArgumentException("Value must be of type long", "value");
                }
                itsValue = val.Value;
            }
        }

        internal static NtwCounter32SnmpVariable Create(SnmpVariable snmpVariable)
        {
            // Rejects any library variable not typed Counter32 before it is cast to the derived
            // counter class.
            if (snmpVariable.Type != SnmpVariableType.Counter32)
            {
                throw new ArgumentException("Invalid SNMP variable type", "snmpVariable");
            }
            var snmpVar = snmpVariable.GetDerivedInstance<SnmpCounter32Variable>();
            return new NtwCounter32SnmpVariable
            {
                ObjectIdentifier = snmpVar.ObjectIdentifier,
                Value = snmpVar.Value,
            };
        }

        /// <summary>
        /// Has no type check of its own; the Value setter rejects anything but a boxed uint.
        /// </summary>
        internal static NtwCounter32SnmpVariable Create(string oid, object unsignedInt)
        {
            return new NtwCounter32SnmpVariable
            {
                ObjectIdentifier = oid,
                Value = unsignedInt,
            };
        }
    }
}
