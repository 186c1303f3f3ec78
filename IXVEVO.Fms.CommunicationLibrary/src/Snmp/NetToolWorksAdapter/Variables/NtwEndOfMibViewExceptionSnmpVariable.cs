/*
 * Represents an SNMP endOfMibView exception marker as an adapter variable that has an OID but no
 * data. Value always reads null, because the setter ignores whatever it is given. One Create
 * method builds the marker from a library variable after checking the variable's type. The other
 * builds it from a bare OID.
 */
using System;
using NetToolWorks.Snmp;

namespace IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter.Variables
{
    internal class NtwEndOfMibViewExceptionSnmpVariable : NtwSnmpVariable
    {
        private object itsValue;

        private NtwEndOfMibViewExceptionSnmpVariable()
        {
        }

        public override SnmpOidType SnmpOidType
        {
            get
            {
                return SnmpOidType.EndOfMibViewException;
            }
        }

        public override object Value
        {
            get
            {
                return itsValue;
            }

            set
            {
                // This is just an excpetion (no data). Leaving the value null.
                itsValue = null;
            }
        }

        internal static NtwEndOfMibViewExceptionSnmpVariable Create(SnmpVariable snmpVariable)
        {
            // Only a library variable typed EndOfMibViewException is accepted; after this check,
            // only its OID is copied and no value is read.
            if (snmpVariable.Type != SnmpVariableType.EndOfMibViewException)
            {
                throw new ArgumentException("Invalid SNMP variable type", "snmpVariable");
            }
            return new NtwEndOfMibViewExceptionSnmpVariable { ObjectIdentifier = snmpVariable.ObjectIdentifier };
        }

        /// <summary>
        /// Takes only an OID, so the marker can be built without a library variable.
        /// </summary>
        internal static NtwEndOfMibViewExceptionSnmpVariable Create(string objectIdentifier)
        {
            return new NtwEndOfMibViewExceptionSnmpVariable { ObjectIdentifier = objectIdentifier };
        }
    }
}
