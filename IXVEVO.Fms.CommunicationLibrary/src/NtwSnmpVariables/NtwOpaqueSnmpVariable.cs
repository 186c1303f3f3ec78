/*
 * Holds an Opaque value as the string the library's typed variable exposes. Create checks the
 * library Type, gets the typed variable via SnmpVariableTypeCracker, and copies the OID and value.
 */
using NetToolWorks.Snmp;

// ReSharper disable once CheckNamespace
namespace IXVEVO.Fms.CommunicationLibrary.NtwSnmpVariables
{

    public class NtwOpaqueSnmpVariable : NtwSnmpVariable
    {
        /// <summary>
        /// The string is stored as given; no decoding or length check is done.
        /// </summary>
        public string Value { get; set; }

        internal static NtwOpaqueSnmpVariable Create(SnmpVariable snmpVariable)
        {
            if (snmpVariable.Type != SnmpVariableType.Opaque)
            {
                throw new System.ArgumentException("Invalid SNMP variable type", "snmpVariable");
            }

            var snmpOpaqueVariable = SnmpVariableTypeCracker.GetDerivedInstance<SnmpOpaqueVariable>(snmpVariable);

            var ntwSnmpVariable = new NtwOpaqueSnmpVariable
            {
                ObjectIdentifier = snmpOpaqueVariable.ObjectIdentifier,
                SnmpOidType = SnmpOidType.Opaque,
                Value = snmpOpaqueVariable.Value
            };

            return ntwSnmpVariable;
        }
    }
}
