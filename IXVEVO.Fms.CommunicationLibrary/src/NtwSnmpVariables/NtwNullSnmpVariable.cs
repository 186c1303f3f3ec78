/*
 * Represents an SNMP Null value, which has only an OID. Create throws ArgumentException for any
 * other library Type and copies the ObjectIdentifier without a typed cast.
 */
using System;
using NetToolWorks.Snmp;

// ReSharper disable once CheckNamespace
namespace IXVEVO.Fms.CommunicationLibrary.NtwSnmpVariables
{

    public class NtwNullSnmpVariable : NtwSnmpVariable
    {
        internal static NtwNullSnmpVariable Create(SnmpVariable snmpVariable)
        {
            if (snmpVariable.Type != SnmpVariableType.Null)
            {
                throw new ArgumentException("Invalid SNMP variable type", "snmpVariable");
            }

            // No Value member exists, so SnmpOidType Null is the only marker of this case.
            var ntwSnmpVariable = new NtwNullSnmpVariable
            {
                ObjectIdentifier = snmpVariable.ObjectIdentifier,
                SnmpOidType = SnmpOidType.Null
            };

            return ntwSnmpVariable;
        }
    }
}
