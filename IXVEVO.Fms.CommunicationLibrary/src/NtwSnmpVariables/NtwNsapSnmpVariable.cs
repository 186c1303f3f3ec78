/*
 * Holds an NSAP address as the string taken from the library's typed variable, with no validation.
 * Create checks that the library Type is NSAP, gets the typed variable from
 * SnmpVariableTypeCracker, and copies the OID and value.
 */
using NetToolWorks.Snmp;

// ReSharper disable once CheckNamespace
namespace IXVEVO.Fms.CommunicationLibrary.NtwSnmpVariables
{

    public class NtwNsapSnmpVariable : NtwSnmpVariable
    {
        public string Value { get; set; }

        internal static NtwNsapSnmpVariable Create(SnmpVariable snmpVariable)
        {
            if (snmpVariable.Type != SnmpVariableType.NSAP)
            {
                throw new System.ArgumentException("Invalid SNMP variable type", "snmpVariable");
            }

            var snmpNsapVariable = SnmpVariableTypeCracker.GetDerivedInstance<SnmpNSAPVariable>(snmpVariable);

            // The library enum spells this type NSAP, while the project's SnmpOidType uses Nsap.
            var ntwSnmpVariable = new NtwNsapSnmpVariable
            {
                ObjectIdentifier = snmpNsapVariable.ObjectIdentifier,
                SnmpOidType = SnmpOidType.Nsap,
                Value = snmpNsapVariable.Value
            };

            return ntwSnmpVariable;
        }
    }
}
