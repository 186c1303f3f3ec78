/*
 * Adapts an SNMP unsigned-integer variable into an NtwSnmpVariable holding a UInt32. Instances
 * come only from the two Create factories: one converts a library variable after checking its type
 * tag, the other takes an OID and an Object. Both assign through the Value setter, which accepts a
 * boxed UInt32 and nothing else.
 */
using System;
using IXVEVO.Fms.CommunicationLibrary.Snmp;

namespace IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter.Variables
{
    public class NtwUnsignedIntegerSnmpVariable : NtwSnmpVariable
    {
        private UInt32 itsValue;
        private NtwUnsignedIntegerSnmpVariable()
        {
        }

        public override SnmpOidType SnmpOidType
        {
            get { return SnmpOidType.UnsignedInteger; }
        }

        public override Object Value
        {
            get { return itsValue; }
            set
            {
                // Null, a boxed Int32 such as 7, or a boxed UInt64 all throw; only a boxed UInt32
                // such as 7u is stored.
                if (!(value is UInt32))
                    throw new ArgumentException("Value must be of type uint", "value");
                itsValue = (UInt32)value;
            }
        }

        #region Class helper methods
        internal static NtwUnsignedIntegerSnmpVariable Create(NetToolWorks.Snmp.SnmpVariable snmpVariable)
        {
            // A variable with a different type tag is rejected with ArgumentException before any
            // conversion.
            if (snmpVariable.Type != NetToolWorks.Snmp.SnmpVariableType.UnsignedInteger)
                throw new ArgumentException("Invalid SNMP variable type", "snmpVariable");

            var sntSnmpVariable = SnmpVariableTypeCracker.GetDerivedInstance<NetToolWorks.Snmp.SnmpUnsignedIntegerVariable>(snmpVariable);
            var ntwSnmpVariable = new NtwUnsignedIntegerSnmpVariable();
            ntwSnmpVariable.ObjectIdentifier = sntSnmpVariable.ObjectIdentifier;
            ntwSnmpVariable.Value = sntSnmpVariable.Value;
            return ntwSnmpVariable;
        }

        /// <summary>
        /// Although the parameter is Object, anything other than a boxed UInt32 makes the setter
        /// throw.
        /// </summary>
        internal static NtwUnsignedIntegerSnmpVariable Create(String oid, Object unsignedInt)
        {
            var ntwSnmpSetRequest = new NtwUnsignedIntegerSnmpVariable();
            ntwSnmpSetRequest.ObjectIdentifier = oid;
            ntwSnmpSetRequest.Value = unsignedInt;
            return ntwSnmpSetRequest;
        }
        #endregion
    }
}
