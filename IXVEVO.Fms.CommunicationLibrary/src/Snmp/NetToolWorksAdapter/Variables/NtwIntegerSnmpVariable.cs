/*
 * Adapts an SNMP Integer variable into an NtwSnmpVariable holding an Int32. Instances come only
 * from the two Create factories, because the constructor is private. One factory converts a
 * library variable after checking its type tag, the other pairs an OID with an Int32. Both write
 * through the Value setter, which accepts only a boxed Int32.
 */
using System;
using IXVEVO.Fms.CommunicationLibrary.Snmp;

namespace IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter.Variables
{
    public class NtwIntegerSnmpVariable : NtwSnmpVariable
    {
        private Int32 itsValue;
        private NtwIntegerSnmpVariable()
        {
        }

        public override SnmpOidType SnmpOidType
        {
            get { return SnmpOidType.Integer; }
        }

        public override Object Value
        {
            get { return itsValue; }
            set
            {
                // The check is an exact boxed-type test, so null, a boxed Int64 such as 5L or a
                // boxed Int16 all throw even when the number fits in an Int32.
                if (!(value is Int32))
                    throw new ArgumentException("Value must be of type int", "value");
                itsValue = (Int32)value;
            }
        }

        #region Class helper methods
        internal static NtwIntegerSnmpVariable Create(NetToolWorks.Snmp.SnmpVariable snmpVariable)
        {
            // Rejects a mismatched variable with ArgumentException before GetDerivedInstance is
            // called.
            if (snmpVariable.Type != NetToolWorks.Snmp.SnmpVariableType.Integer)
                throw new ArgumentException("Invalid SNMP variable type", "snmpVariable");

            var sntSnmpVariable = SnmpVariableTypeCracker.GetDerivedInstance<NetToolWorks.Snmp.SnmpIntegerVariable>(snmpVariable);
            var ntwSnmpVariable = new NtwIntegerSnmpVariable();
            ntwSnmpVariable.ObjectIdentifier = sntSnmpVariable.ObjectIdentifier;
            // Assigning through the setter means the library value must box as an Int32 or this
            // factory throws.
            ntwSnmpVariable.Value = sntSnmpVariable.Value;
            return ntwSnmpVariable;
        }

        internal static NtwIntegerSnmpVariable Create(string oid, Int32 integer)
        {
            var ntwSnmpSetRequest = new NtwIntegerSnmpVariable();
            ntwSnmpSetRequest.ObjectIdentifier = oid;
            ntwSnmpSetRequest.Value = integer;
            return ntwSnmpSetRequest;
        }
        #endregion
    }
}
