/*
 * Adapts an SNMP TimeTicks variable into an NtwSnmpVariable holding a UInt32 tick count. The
 * private constructor leaves two Create factories: one converts a library variable after checking
 * its type tag, the other takes an OID and an Object. Both store the value through the setter,
 * which accepts only a boxed UInt32.
 */
using System;
using IXVEVO.Fms.CommunicationLibrary.Snmp;

namespace IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter.Variables
{
    public class NtwTimeTicksSnmpVariable : NtwSnmpVariable
    {
        private UInt32 itsValue;
        private NtwTimeTicksSnmpVariable()
        {
        }

        public override SnmpOidType SnmpOidType
        {
            get { return SnmpOidType.TimeTicks; }
        }

        public override Object Value
        {
            get { return itsValue; }
            set
            {
                // Exact boxed-type test: a boxed Int32 such as 100 throws even though it is
                // non-negative, and null throws as well; pass 100u instead.
                if (!(value is UInt32))
                    throw new ArgumentException("Value must be of type uint", "value");
                var intValue = (UInt32)value;
                itsValue = intValue;
            }
        }

        #region Class helper methods
        internal static NtwTimeTicksSnmpVariable Create(NetToolWorks.Snmp.SnmpVariable snmpVariable)
        {
            // Any other type tag throws ArgumentException before GetDerivedInstance is reached.
            if (snmpVariable.Type != NetToolWorks.Snmp.SnmpVariableType.TimeTicks)
                throw new ArgumentException("Invalid SNMP variable type", "snmpVariable");

            var sntSnmpVariable = SnmpVariableTypeCracker.GetDerivedInstance<NetToolWorks.Snmp.SnmpTimeTicksVariable>(snmpVariable);
            var ntwSnmpVariable = new NtwTimeTicksSnmpVariable();
            ntwSnmpVariable.ObjectIdentifier = sntSnmpVariable.ObjectIdentifier;
            ntwSnmpVariable.Value = sntSnmpVariable.Value;
            return ntwSnmpVariable;
        }

        /// <summary>
        /// The Object parameter must already be a boxed UInt32, or the setter throws.
        /// </summary>
        internal static NtwTimeTicksSnmpVariable Create(String oid, Object unsignedInt)
        {
            var ntwSnmpSetRequest = new NtwTimeTicksSnmpVariable();
            ntwSnmpSetRequest.ObjectIdentifier = oid;
            ntwSnmpSetRequest.Value = unsignedInt;
            return ntwSnmpSetRequest;
        }
        #endregion
    }
}
