/*
 * Holds a Gauge32 value as a long and refuses negatives in its setter. Create verifies the library
 * Type, obtains the typed variable through SnmpVariableTypeCracker, and copies the OID and value.
 */
using NetToolWorks.Snmp;

// ReSharper disable once CheckNamespace
namespace IXVEVO.Fms.CommunicationLibrary.NtwSnmpVariables
{
    public class NtwGauge32SnmpVariable : NtwSnmpVariable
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
                // Zero is stored; a value such as -5 throws ArgumentException.
                if (value < 0)
                {
                    throw new System.ArgumentException("Value must be positive", "value");
                }

                this.itsValue = value;
            }
        }

        internal static NtwGauge32SnmpVariable Create(SnmpVariable snmpVariable)
        {
            if (snmpVariable.Type != SnmpVariableType.Gauge32)
            {
                throw new System.ArgumentException("Invalid SNMP variable type", "snmpVariable");
            }

            var snmpGauge32Variable = SnmpVariableTypeCracker.GetDerivedInstance<SnmpGauge32Variable>(snmpVariable);

            // Value is set through the setter, so a negative library value surfaces as an
            // ArgumentException from Create.
            var ntwSnmpVariable = new NtwGauge32SnmpVariable
            {
                ObjectIdentifier = snmpGauge32Variable.ObjectIdentifier,
                SnmpOidType = SnmpOidType.Gauge32,
                Value = snmpGauge32Variable.Value
            };

            return ntwSnmpVariable;
        }
    }
}
