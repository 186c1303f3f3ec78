/*
 * Adapts an SNMP NSAP variable into an NtwSnmpVariable whose value is a byte array. The private
 * constructor leaves three Create factories: one converts a library variable, and two build from
 * an OID plus either raw bytes or text. Every path assigns through the Value setter, which copies
 * a non-null array into a new one of the same length, so changing the caller's array afterwards
 * does not change the stored value.
 */
using System;
using IXVEVO.Fms.CommunicationLibrary.Snmp;

namespace IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter.Variables
{
    public class NtwNsapSnmpVariable : NtwSnmpVariable
    {
        private Byte[] itsValueBytes;
        private NtwNsapSnmpVariable()
        {
        }

        public override SnmpOidType SnmpOidType
        {
            get { return SnmpOidType.Nsap; }
        }

        public override Object Value
        {
            get { return itsValueBytes; }
            set
            {
                // Null clears the value rather than throwing; an empty array is copied into a new
                // zero-length array.
                if (value == null)
                {
                    itsValueBytes = null;
                }
                else
                {
                    var bytes = value as Byte[];
                    // A non-null value of any type other than Byte[], such as a string, throws
                    // here.
                    if (bytes == null)
                        throw new ArgumentNullException("value", "Value must be of type byte[]");

                    itsValueBytes = new Byte[bytes.Length];
                    bytes.CopyTo(itsValueBytes, 0);
                }
            }
        }

        #region Class helper methods
        internal static NtwNsapSnmpVariable Create(NetToolWorks.Snmp.SnmpVariable snmpVariable)
        {
            // Two checks run: the type tag must be NSAP, and the object must actually be an
            // SnmpNSAPVariable; either mismatch throws ArgumentException.
            if (snmpVariable.Type != NetToolWorks.Snmp.SnmpVariableType.NSAP)
                throw new ArgumentException("Invalid SNMP variable type", "snmpVariable");

            var nsapVariable = snmpVariable as NetToolWorks.Snmp.SnmpNSAPVariable;
            if (nsapVariable == null)
                throw new ArgumentException("Invalid SNMP variable type", "snmpVariable");

            var ntwSnmpVariable = new NtwNsapSnmpVariable();
            ntwSnmpVariable.ObjectIdentifier = snmpVariable.ObjectIdentifier;
            // ValueByteArray is copied by the setter, so the stored bytes do not follow later
            // changes to that array.
            ntwSnmpVariable.Value = nsapVariable.ValueByteArray;
            return ntwSnmpVariable;
        }

        internal static NtwNsapSnmpVariable Create(String oid, Byte[] value)
        {
            var ntwSnmpSetRequest = new NtwNsapSnmpVariable();
            ntwSnmpSetRequest.ObjectIdentifier = oid;
            ntwSnmpSetRequest.Value = value;
            return ntwSnmpSetRequest;
        }

        /// <summary>
        /// The text is encoded as UTF-8 before storing, so "AB" becomes the two bytes 0x41 0x42,
        /// and "é" also becomes two bytes; null text stays null.
        /// </summary>
        internal static NtwNsapSnmpVariable Create(String oid, String value)
        {
            var ntwSnmpSetRequest = new NtwNsapSnmpVariable();
            ntwSnmpSetRequest.ObjectIdentifier = oid;
            ntwSnmpSetRequest.Value = (value != null) ? System.Text.Encoding.UTF8.GetBytes(value) : null;
            return ntwSnmpSetRequest;
        }
        #endregion
    }
}
