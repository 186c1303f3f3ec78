/*
 * Holds an SNMP unsigned integer in a long, so the non-negative check in the setter is the only
 * range rule. Create verifies the library Type, takes the typed variable from
 * SnmpVariableTypeCracker, and copies the OID and value.
 */
using NetToolWorks.Snmp;

// ReSharper disable once CheckNamespace
namespace IXVEVO.Fms.CommunicationLibrary.NtwSnmpVariables
{

    public class NtwUnsignedIntegerSnmpVariable : NtwSnmpVariable
    {
        private long itsValue;
        public long Value
        {
            get
            {
                return this.itsValue;
            }
            set
            {
                // Zero is stored; any value below zero, such as -1, throws ArgumentException.
                if (value < 0)
                {
                    throw new System.ArgumentException("Value must be positive", "value");
                }

                this.itsValue = value;
            }
        }

        internal static NtwUnsignedIntegerSnmpVariable Create(SnmpVariable snmpVariable)
        {
            if (snmpVariable.Type != SnmpVariableType.UnsignedInteger)
            {
                throw new System.ArgumentException("Invalid SNMP variable type", "snmpVariable");
            }

            var snmpUnsignedIntegerVariable = SnmpVariableTypeCracker.GetDerivedInstance<SnmpUnsignedIntegerVariable>(snmpVariable);

            // Setting Value in the initializer runs the setter, so a negative library value makes
            // Create throw.
            var ntwSnmpVariable = new NtwUnsignedIntegerSnmpVariable
            {
                ObjectIdentifier = snmpUnsignedIntegerVariable.ObjectIdentifier,
                SnmpOidType = SnmpOidType.UnsignedInteger,
                Value = snmpUnsignedIntegerVariable.Value
            };

            return ntwSnmpVariable;
        }
    }
}
