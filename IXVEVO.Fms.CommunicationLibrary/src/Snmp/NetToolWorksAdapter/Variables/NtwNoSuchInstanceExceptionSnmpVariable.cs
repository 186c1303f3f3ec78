/*
 * Represents an SNMP noSuchInstance result, which carries an OID but no value. The private
 * constructor leaves the two Create factories as the only source of instances. One copies just the
 * OID from a library variable after checking its type tag, the other takes an OID directly. Value
 * always reads as null, because the setter discards whatever it is given.
 */
using System;
using IXVEVO.Fms.CommunicationLibrary.Snmp;

namespace IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter.Variables
{
    public class NtwNoSuchInstanceExceptionSnmpVariable : NtwSnmpVariable
    {
        private Object itsValue;
        private NtwNoSuchInstanceExceptionSnmpVariable()
        {
        }

        public override SnmpOidType SnmpOidType
        {
            get { return SnmpOidType.NoSuchInstanceException; }
        }

        public override Object Value
        {
            get { return itsValue; }
            // The setter ignores its argument and stores null, so assigning any object, even a
            // string, leaves Value null without an error.
            set { itsValue = null; }
        }

        #region Class helper methods
        internal static NtwNoSuchInstanceExceptionSnmpVariable Create(NetToolWorks.Snmp.SnmpVariable snmpVariable)
        {
            // The library variable's value is never read; only its ObjectIdentifier is copied once
            // the type tag matches.
            if (snmpVariable.Type != NetToolWorks.Snmp.SnmpVariableType.NoSuchInstanceException)
                throw new ArgumentException("Invalid SNMP variable type", "snmpVariable");

            var ntwSnmpVariable = new NtwNoSuchInstanceExceptionSnmpVariable();
            ntwSnmpVariable.ObjectIdentifier = snmpVariable.ObjectIdentifier;
            return ntwSnmpVariable;
        }

        internal static NtwNoSuchInstanceExceptionSnmpVariable Create(String oid)
        {
            var ntwSnmpSetRequest = new NtwNoSuchInstanceExceptionSnmpVariable();
            ntwSnmpSetRequest.ObjectIdentifier = oid;
            ntwSnmpSetRequest.Value = null;
            return ntwSnmpSetRequest;
        }
        #endregion
    }
}
