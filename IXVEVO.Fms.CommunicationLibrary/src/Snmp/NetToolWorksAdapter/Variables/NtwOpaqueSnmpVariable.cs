/*
 * Adapts an SNMP Opaque variable into an NtwSnmpVariable whose value is held as a string. The
 * private constructor leaves two Create factories: one converts a library variable after checking
 * its type tag, the other takes an OID and an Object. Both assign through the Value setter, so
 * only a string or null is ever stored.
 */
using System;
using IXVEVO.Fms.CommunicationLibrary.Snmp;

namespace IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter.Variables
{
    public class NtwOpaqueSnmpVariable : NtwSnmpVariable
    {
        private String itsValue;
        private NtwOpaqueSnmpVariable()
        {
        }

        public override SnmpOidType SnmpOidType
        {
            get { return SnmpOidType.Opaque; }
        }

        public override Object Value
        {
            get { return itsValue; }
            // Null stays null and a string is kept as is; any other type throws.
            set
            {
                var itsString = (String)null;
                if (value != null)
                {
                    itsString = value as String;
                    if (itsString == null)
                        throw new ArgumentNullException("value", "Value must be of type string");
                }
                itsValue = itsString;
            }
        }

        #region Class helper methods
        internal static NtwOpaqueSnmpVariable Create(NetToolWorks.Snmp.SnmpVariable snmpVariable)
        {
            // Variables with any other type tag are rejected before the typed variable is fetched.
            if (snmpVariable.Type != NetToolWorks.Snmp.SnmpVariableType.Opaque)
                throw new ArgumentException("Invalid SNMP variable type", "snmpVariable");

            var sntSnmpVariable = SnmpVariableTypeCracker.GetDerivedInstance<NetToolWorks.Snmp.SnmpOpaqueVariable>(snmpVariable);
            var ntwSnmpVariable = new NtwOpaqueSnmpVariable();
            ntwSnmpVariable.ObjectIdentifier = sntSnmpVariable.ObjectIdentifier;
            ntwSnmpVariable.Value = sntSnmpVariable.Value;
            return ntwSnmpVariable;
        }

        /// <summary>
        /// The parameter is typed Object, but the setter still throws unless it is a string or
        /// null; passing a Byte[], for example, throws.
        /// </summary>
        internal static NtwOpaqueSnmpVariable Create(String oid, Object opaque)
        {
            var ntwSnmpSetRequest = new NtwOpaqueSnmpVariable();
            ntwSnmpSetRequest.ObjectIdentifier = oid;
            ntwSnmpSetRequest.Value = opaque;
            return ntwSnmpSetRequest;
        }
        #endregion
    }
}
