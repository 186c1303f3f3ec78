/*
 * Holds an SNMP Integer as a C# int with no range check. Create rejects other library types, takes
 * the typed variable from SnmpVariableTypeCracker, and copies the OID and value.
 */
using NetToolWorks.Snmp;

// ReSharper disable once CheckNamespace
namespace IXVEVO.Fms.CommunicationLibrary.NtwSnmpVariables
{

    public class NtwIntegerSnmpVariable : NtwSnmpVariable
    {
        /// <summary>
        /// Negative values are allowed here, unlike in the counter, gauge and time-tick variables.
        /// </summary>
        public int Value { get; set; }

        internal static NtwIntegerSnmpVariable Create(SnmpVariable snmpVariable)
        {
            if (snmpVariable.Type != SnmpVariableType.Integer)
            {
                throw new System.ArgumentException("Invalid SNMP variable type", "snmpVariable");
            }

            var snmpIntegerVariable = SnmpVariableTypeCracker.GetDerivedInstance<SnmpIntegerVariable>(snmpVariable);

            var ntwSnmpVariable = new NtwIntegerSnmpVariable
            {
                ObjectIdentifier = snmpIntegerVariable.ObjectIdentifier,
                SnmpOidType = SnmpOidType.Integer,
                Value = snmpIntegerVariable.Value
            };

            return ntwSnmpVariable;
        }
    }
}
