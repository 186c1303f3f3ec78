/*
 * Holds a Counter32 value as a long and rejects negative values in its setter. Create checks the
 * library variable's type, gets its typed form through SnmpVariableTypeCracker, and copies the OID
 * and value.
 */
using NetToolWorks.Snmp;

// ReSharper disable once CheckNamespace
namespace IXVEVO.Fms.CommunicationLibrary.NtwSnmpVariables
{

    public class NtwCounter32SnmpVariable : NtwSnmpVariable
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
                // Zero is accepted; only values below zero throw, so -1 raises ArgumentException.
                if (value < 0)
                {
                    throw new System.ArgumentException("Value must be positive", "value");
                }

                this.itsValue = value;
            }
        }

        internal static NtwCounter32SnmpVariable Create(SnmpVariable snmpVariable)
        {
            if (snmpVariable.Type != SnmpVariableType.Counter32)
            {
                throw new System.ArgumentException("Invalid SNMP variable type", "snmpVariable");
            }

            var snmpCounter32Variable = SnmpVariableTypeCracker.GetDerivedInstance<SnmpCounter32Variable>(snmpVariable);

            // Value goes through the setter, so a negative library value makes Create throw
            // ArgumentException.
            var ntwSnmpVariable = new NtwCounter32SnmpVariable
            {
                ObjectIdentifier = snmpCounter32Variable.ObjectIdentifier,
                SnmpOidType = SnmpOidType.Counter32,
                Value = snmpCounter32Variable.Value
            };

            return ntwSnmpVariable;
        }
    }
}
