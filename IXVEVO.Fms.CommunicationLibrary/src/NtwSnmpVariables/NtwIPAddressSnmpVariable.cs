/*
 * Holds an IP address as the string the library's typed variable provides, without parsing or
 * validating it. Create rejects types other than IPAddress, gets the typed variable via
 * SnmpVariableTypeCracker, and copies the OID and value.
 */
using NetToolWorks.Snmp;

// ReSharper disable once CheckNamespace
namespace IXVEVO.Fms.CommunicationLibrary.NtwSnmpVariables
{

    public class NtwIPAddressSnmpVariable : NtwSnmpVariable
    {
        /// <summary>
        /// Any string, including null, can be assigned; no format is enforced.
        /// </summary>
        public string Value { get; set; }

        internal static NtwIPAddressSnmpVariable Create(SnmpVariable snmpVariable)
        {
            if (snmpVariable.Type != SnmpVariableType.IPAddress)
            {
                throw new System.ArgumentException("Invalid SNMP variable type", "snmpVariable");
            }

            var snmpIPAddressVariable = SnmpVariableTypeCracker.GetDerivedInstance<SnmpIPAddressVariable>(snmpVariable);

            var ntwSnmpVariable = new NtwIPAddressSnmpVariable
            {
                ObjectIdentifier = snmpIPAddressVariable.ObjectIdentifier,
                SnmpOidType = SnmpOidType.IPAddress,
                Value = snmpIPAddressVariable.Value
            };

            return ntwSnmpVariable;
        }
    }
}
