/*
 * Holds a Counter64 value as a decimal, which can represent every unsigned 64-bit count up to
 * 18446744073709551615, and rejects negative values. Create checks the type, obtains the typed
 * variable via SnmpVariableTypeCracker, and copies the OID and value.
 */
using NetToolWorks.Snmp;

// ReSharper disable once CheckNamespace
namespace IXVEVO.Fms.CommunicationLibrary.NtwSnmpVariables
{

    public class NtwCounter64SnmpVariable : NtwSnmpVariable
    {
        private decimal itsValue;
        public decimal Value
        {
            get
            {
                return this.itsValue;
            }
            set
            {
                // Only negatives throw; zero and the largest 64-bit counts are stored.
                if (value < 0)
                {
                    throw new System.ArgumentException("Value must be positive", "value");
                }

                this.itsValue = value;
            }
        }

        internal static NtwCounter64SnmpVariable Create(SnmpVariable snmpVariable)
        {
            if (snmpVariable.Type != SnmpVariableType.Counter64)
            {
                throw new System.ArgumentException("Invalid SNMP variable type", "snmpVariable");
            }

            var snmpCounter64Variable = SnmpVariableTypeCracker.GetDerivedInstance<SnmpCounter64Variable>(snmpVariable);

            // Assigning Value here runs the setter's range check on the library value.
            var ntwSnmpVariable = new NtwCounter64SnmpVariable
            {
                ObjectIdentifier = snmpCounter64Variable.ObjectIdentifier,
                SnmpOidType = SnmpOidType.Counter64,
                Value = snmpCounter64Variable.Value
            };

            return ntwSnmpVariable;
        }
    }
}
