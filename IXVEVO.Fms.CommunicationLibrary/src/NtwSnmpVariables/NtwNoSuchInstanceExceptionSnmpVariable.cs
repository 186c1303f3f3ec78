/*
 * Represents a noSuchInstance result, which carries an OID but no value. Create checks the library
 * Type and copies only the ObjectIdentifier.
 */
using System;
using NetToolWorks.Snmp;

// ReSharper disable once CheckNamespace
namespace IXVEVO.Fms.CommunicationLibrary.NtwSnmpVariables
{
    public class NtwNoSuchInstanceExceptionSnmpVariable : NtwSnmpVariable
    {
        /// <summary>
        /// Unlike the other Create methods, this one is declared to return the base
        /// NtwSnmpVariable, so callers need a cast to reach the subclass.
        /// </summary>
        internal static NtwSnmpVariable Create(SnmpVariable snmpVariable)
        {
            if (snmpVariable.Type != SnmpVariableType.NoSuchInstanceException)
            {
                throw new ArgumentException("Invalid SNMP variable type", "snmpVariable");
            }

            var ntwSnmpVariable = new NtwNoSuchInstanceExceptionSnmpVariable
            {
                ObjectIdentifier = snmpVariable.ObjectIdentifier,
                SnmpOidType = SnmpOidType.NoSuchInstanceException
            };

            return ntwSnmpVariable;
        }
    }
}
