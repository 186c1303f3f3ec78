/*
 * Represents an SNMP noSuchObject result, carrying only an OID. Instances are built solely by the
 * two Create factories: one checks a library variable's type tag and copies its OID, the other
 * takes an OID string. Value is null in every case, since the setter stores null regardless of its
 * input.
 */
using System;
using IXVEVO.Fms.CommunicationLibrary.Snmp;

namespace IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter.Variables
{
    public class NtwNoSuchObjectExceptionSnmpVariable : NtwSnmpVariable
    {
        private Object itsValue;

        private NtwNoSuchObjectExceptionSnmpVariable()
        {
        }

        public override SnmpOidType SnmpOidType
        {
            get { return SnmpOidType.NoSuchObjectException; }
        }

        public override Object Value
        {
            get { return itsValue; }
            // Any assigned value is dropped and null is stored instead; no exception is raised for
            // a non-null argument.
            set { itsValue = null; }
        }

        #region Class helper methods
        internal static NtwNoSuchObjectExceptionSnmpVariable Create(NetToolWorks.Snmp.SnmpVariable snmpVariable)
        {
            // Only the type tag is checked, and only the OID is taken from the library variable.
            if (snmpVariable.Type != NetToolWorks.Snmp.SnmpVariableType.NoSuchObjectException)
                throw new ArgumentException("Invalid SNMP variable type", "snmpVariable");

            var ntwSnmpVariable = new NtwNoSuchObjectExceptionSnmpVariable();
            ntwSnmpVariable.ObjectIdentifier = snmpVariable.ObjectIdentifier;
            return ntwSnmpVariable;
        }

        internal static NtwNoSuchObjectExceptionSnmpVariable Create(String oid)
        {
            var ntwSnmpSetRequest = new NtwNoSuchObjectExceptionSnmpVariable();
            ntwSnmpSetRequest.ObjectIdentifier = oid;
            ntwSnmpSetRequest.Value = null;
            return ntwSnmpSetRequest;
        }
        #endregion
    }
}
