/*
 * Holds a TimeTicks value as a long and rejects negatives in its setter. Create checks the library
 * Type, obtains the typed variable through SnmpVariableTypeCracker, and copies the OID and value,
 * so the range check also applies to values arriving from the library.
 */
using NetToolWorks.Snmp;

// ReSharper disable once CheckNamespace
namespace IXVEVO.Fms.CommunicationLibrary.NtwSnmpVariables
{

    public class NtwTimeTicksSnmpVariable : NtwSnmpVariable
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
                // Zero is a valid reading; -1 throws ArgumentException.
                if (value < 0)
                {
                    throw new System.ArgumentException("Value must be positive", "value");
                }

                this.itsValue = value;
            }
        }

        internal static NtwTimeTicksSnmpVariable Create(SnmpVariable snmpVariable)
        {
            if (snmpVariable.Type != SnmpVariableType.TimeTicks)
            {
                throw new System.ArgumentException("Invalid SNMP variable type", "snmpVariable");
            }

            var snmpTimeTicksVariable = SnmpVariableTypeCracker.GetDerivedInstance<SnmpTimeTicksVariable>(snmpVariable);

            // No unit conversion happens; the tick count is copied as it is.
            var ntwSnmpVariable = new NtwTimeTicksSnmpVariable
            {
                ObjectIdentifier = snmpTimeTicksVariable.ObjectIdentifier,
                SnmpOidType = SnmpOidType.TimeTicks,
                Value = snmpTimeTicksVariable.Value
            };

            return ntwSnmpVariable;
        }
    }
}
