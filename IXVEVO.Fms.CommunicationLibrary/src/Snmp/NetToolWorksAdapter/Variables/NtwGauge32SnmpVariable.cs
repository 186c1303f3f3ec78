/*
 * Holds an SNMP Gauge32 reading as an adapter variable with an OID and a uint value. The
 * constructor is private, so instances come only from the two Create methods. One converts a
 * library variable after checking its type; the other builds a variable from an OID and a boxed
 * value. Both pass the value through the Value setter, which accepts only a uint.
 */
using System;
using NetToolWorks.Snmp;

namespace IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter.Variables
{
    public class NtwGauge32SnmpVariable : NtwSnmpVariable
    {
        private uint itsValue;

        private NtwGauge32SnmpVariable()
        {
        }

        public override SnmpOidType SnmpOidType
        {
            get
            {
                return SnmpOidType.Gauge32;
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

        internal static NtwGauge32SnmpVariable Create(SnmpVariable snmpVariable)
        {
            // Rejects any library variable not typed Gauge32 before it is cast to the derived
            // gauge class.
            if (snmpVariable.Type != SnmpVariableType.Gauge32)
            {
                throw new ArgumentException("Invalid SNMP variable type", "snmpVariable");
            }
            var snmpVar = snmpVariable.GetDerivedInstance<SnmpGauge32Variable>();
            return new NtwGauge32SnmpVariable
            {
                ObjectIdentifier = snmpVar.ObjectIdentifier,
                Value = snmpVar.Value,
            };
        }

        /// <summary>
        /// Has no type check of its own; the Value setter rejects anything but a boxed uint.
        /// </summary>
        internal static NtwGauge32SnmpVariable Create(string oid, object unsignedInt)
        {
            return new NtwGauge32SnmpVariable
            {
                ObjectIdentifier = oid,
                Value = unsignedInt,
            };
        }
    }
}
