/*
 * Holds a value that is itself an OID, kept as a string and separate from the variable's own
 * ObjectIdentifier. Create checks the library Type, gets the typed variable through
 * SnmpVariableTypeCracker, and copies both strings.
 */
using NetToolWorks.Snmp;

// ReSharper disable once CheckNamespace
namespace IXVEVO.Fms.CommunicationLibrary.NtwSnmpVariables
{

    public class NtwObjectIdentifierSnmpVariable : NtwSnmpVariable
    {
        /// <summary>
        /// This is the OID the variable points to, not the OID it was read from; no format check is
        /// made.
        /// </summary>
        public string Value { get; set; }

        internal static NtwObjectIdentifierSnmpVariable Create(SnmpVariable snmpVariable)
        {
            if (snmpVariable.Type != SnmpVariableType.ObjectIdentifier)
            {
                throw new System.ArgumentException("Invalid SNMP variable type", "snmpVariable");
            }

            var snmpObjectIdentifierVariable = SnmpVariableTypeCracker.GetDerivedInstance<SnmpObjectIdentifierVariable>(snmpVariable);

            var ntwSnmpVariable = new NtwObjectIdentifierSnmpVariable
            {
                ObjectIdentifier = snmpObjectIdentifierVariable.ObjectIdentifier,
                SnmpOidType = SnmpOidType.ObjectIdentifier,
                Value = snmpObjectIdentifierVariable.Value
            };

            return ntwSnmpVariable;
        }
    }
}
