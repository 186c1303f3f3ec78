/*
 * Represents an SNMP Null variable, which has an OID and no value. The two Create factories are
 * the only way to get an instance: one checks a library variable's type tag and copies its OID,
 * the other takes an OID string. Value is always null because the setter stores null whatever it
 * receives.
 */
using System;
using IXVEVO.Fms.CommunicationLibrary.Snmp;

namespace IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter.Variables
{
    public class NtwNullSnmpVariable : NtwSnmpVariable
    {
        private Object itsValue;
        private NtwNullSnmpVariable()
        {
        }

        public override SnmpOidType SnmpOidType
        {
            get { return SnmpOidType.Null; }
        }

        public override Object Value
        {
            get { return itsValue; }
            // The argument is ignored, so assigning a non-null object raises no error and still
            // leaves Value null.
            set { itsValue = null; }
        }

        #region Class helper methods
        internal static NtwNullSnmpVariable Create(NetToolWorks.Snmp.SnmpVariable snmpVariable)
        {
            // Only the type tag is checked; nothing but the OID is read from the library variable.
            if (snmpVariable.Type != NetToolWorks.Snmp.SnmpVariableType.Null)
                throw new ArgumentException("Invalid SNMP variable type", "snmpVariable");

            var ntwSnmpVariable = new NtwNullSnmpVariable();
            ntwSnmpVariable.ObjectIdentifier = snmpVariable.ObjectIdentifier;
            return ntwSnmpVariable;
        }

        internal static NtwNullSnmpVariable Create(String oid)
        {
            var ntwSnmpSetRequest = new NtwNullSnmpVariable();
            ntwSnmpSetRequest.ObjectIdentifier = oid;
            ntwSnmpSetRequest.Value = null;
            return ntwSnmpSetRequest;
        }
        #endregion
    }
}
