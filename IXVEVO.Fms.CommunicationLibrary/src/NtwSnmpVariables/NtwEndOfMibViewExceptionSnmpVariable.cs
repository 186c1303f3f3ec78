/*
 * Represents an endOfMibView result, which carries only an OID and no value. Create rejects any
 * library variable whose Type is not EndOfMibViewException and copies just its ObjectIdentifier.
 */
using System;
using NetToolWorks.Snmp;

// ReSharper disable once CheckNamespace
namespace IXVEVO.Fms.CommunicationLibrary.NtwSnmpVariables
{

    public class NtwEndOfMibViewExceptionSnmpVariable : NtwSnmpVariable
    {
        internal static NtwEndOfMibViewExceptionSnmpVariable Create(SnmpVariable snmpVariable)
        {
            if (snmpVariable.Type != SnmpVariableType.EndOfMibViewException)
            {
                throw new ArgumentException("Invalid SNMP variable type", "snmpVariable");
            }

            // No typed cast is needed, because only the base ObjectIdentifier is read.
            var ntwSnmpVariable = new NtwEndOfMibViewExceptionSnmpVariable
            {
                ObjectIdentifier = snmpVariable.ObjectIdentifier,
                SnmpOidType = SnmpOidType.EndOfMibViewException
            };

            return ntwSnmpVariable;
        }
    }
}
