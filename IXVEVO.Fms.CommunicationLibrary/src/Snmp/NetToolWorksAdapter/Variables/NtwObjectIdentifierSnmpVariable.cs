/*
 * Adapts an SNMP ObjectIdentifier variable, whose value is itself an OID held as a string.
 * ObjectIdentifier from the base class names the variable, while Value holds the OID it reports,
 * so the two are separate strings. The private constructor leaves two Create factories: one
 * converts a library variable after checking its type tag, the other pairs an OID with an
 * OID-valued string. Both go through the Value setter, which accepts only a string or null.
 */
using System;
using IXVEVO.Fms.CommunicationLibrary.Snmp;

namespace IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter.Variables
{
    public class NtwObjectIdentifierSnmpVariable : NtwSnmpVariable
    {
        private String itsValue;
        private NtwObjectIdentifierSnmpVariable()
        {
        }

        public override SnmpOidType SnmpOidType
        {
            get { return SnmpOidType.ObjectIdentifier; }
        }

        public override Object Value
        {
            get { return itsValue; }
            // Null is kept as null; a string is stored as given without checking it is
            // dotted-numeric; any other type throws.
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
        internal static NtwObjectIdentifierSnmpVariable Create(NetToolWorks.Snmp.SnmpVariable snmpVariable)
        {
            // Any variable not tagged ObjectIdentifier throws ArgumentException before the typed
            // variable is fetched.
            if (snmpVariable.Type != NetToolWorks.Snmp.SnmpVariableType.ObjectIdentifier)
                throw new ArgumentException("Invalid SNMP variable type", "snmpVariable");

            var sntSnmpVariable = SnmpVariableTypeCracker.GetDerivedInstance<NetToolWorks.Snmp.SnmpObjectIdentifierVariable>(snmpVariable);
            var ntwSnmpVariable = new NtwObjectIdentifierSnmpVariable();
            ntwSnmpVariable.ObjectIdentifier = sntSnmpVariable.ObjectIdentifier;
            ntwSnmpVariable.Value = sntSnmpVariable.Value;
            return ntwSnmpVariable;
        }

        /// <summary>
        /// This attribute only silences code-analysis rule CA1800 for the cast below; casting a
        /// String to String leaves the value unchanged.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily")]
        internal static NtwObjectIdentifierSnmpVariable Create(String oid, String objectIdentifier)
        {
            var ntwSnmpSetRequest = new NtwObjectIdentifierSnmpVariable();
            ntwSnmpSetRequest.ObjectIdentifier = oid;
            ntwSnmpSetRequest.Value = (String)objectIdentifier;
            return ntwSnmpSetRequest;
        }
        #endregion
    }
}
