/*
 * Adapts an IP-address SNMP variable from the NetToolWorks.Snmp library into an NtwSnmpVariable
 * whose value is a string. The private constructor leaves the two Create factories as the only way
 * to get an instance: one converts a library variable after checking its type tag, the other
 * builds one from an OID and an address string. Both fill Value through the property setter, so
 * its string-or-null rule always applies.
 */
using System;
using IXVEVO.Fms.CommunicationLibrary.Snmp;

namespace IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter.Variables
{
    public class NtwIPAddressSnmpVariable : NtwSnmpVariable
    {
        private String itsValue;
        private NtwIPAddressSnmpVariable()
        {
        }

        public override SnmpOidType SnmpOidType
        {
            get { return SnmpOidType.IPAddress; }
        }

        public override Object Value
        {
            get { return itsValue; }
            // Null is stored as null, a string is kept as given, and anything else throws; for
            // example, a boxed 167772161 is rejected even though it could encode an address.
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
        internal static NtwIPAddressSnmpVariable Create(NetToolWorks.Snmp.SnmpVariable snmpVariable)
        {
            // The type tag is checked before the typed variable is fetched, so a variable of any
            // other SNMP type fails here with ArgumentException.
            if (snmpVariable.Type != NetToolWorks.Snmp.SnmpVariableType.IPAddress)
                throw new ArgumentException("Invalid SNMP variable type", "snmpVariable");

            var sntSnmpVariable = SnmpVariableTypeCracker.GetDerivedInstance<NetToolWorks.Snmp.SnmpIPAddressVariable>(snmpVariable);
            var ntwSnmpVariable = new NtwIPAddressSnmpVariable();
            ntwSnmpVariable.ObjectIdentifier = sntSnmpVariable.ObjectIdentifier;
            ntwSnmpVariable.Value = sntSnmpVariable.Value;
            return ntwSnmpVariable;
        }

        /// <summary>
        /// Neither the OID nor the address text is parsed or checked for format; a null ip is
        /// accepted and stored as null.
        /// </summary>
        internal static NtwIPAddressSnmpVariable Create(String oid, String ip)
        {
            var ntwSnmpSetRequest = new NtwIPAddressSnmpVariable();
            ntwSnmpSetRequest.ObjectIdentifier = oid;
            ntwSnmpSetRequest.Value = ip;
            return ntwSnmpSetRequest;
        }
        #endregion
    }
}
