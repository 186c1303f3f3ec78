/*
 * Represents a noSuchObject result: an OID with no value. Create throws ArgumentException for any
 * other library Type and copies the ObjectIdentifier straight from the base SnmpVariable, without
 * a typed cast.
 */
using System;
using NetToolWorks.Snmp;

// ReSharper disable once CheckNamespace
namespace IXVEVO.Fms.CommunicationLibrary.NtwSnmpVariables
{

    public class NtwNoSuchObjectExceptionSnmpVariable : NtwSnmpVariable
    {
        internal static NtwNoSuchObjectExceptionSnmpVariable Create(SnmpVariable snmpVariable)
        {
            if (snmpVariable.Type != SnmpVariableType.NoSuchObjectException)
            {
                throw new ArgumentException("Invalid SNMP variable type", "snmpVariable");
            }

            // SnmpOidType must be set here, since NtwSnmpVariable leaves it at the enum's default.
            var ntwSnmpVariable = new NtwNoSuchObjectExceptionSnmpVariable
            {
                ObjectIdentifier = snmpVariable.ObjectIdentifier,
                SnmpOidType = SnmpOidType.NoSuchObjectException
            };

            return ntwSnmpVariable;
        }
    }
}
