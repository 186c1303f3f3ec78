/*
 * Adapts an SNMP OctetString variable into an NtwSnmpVariable holding a byte array. Construction
 * goes through three Create factories only: one converts a library variable, and two build from an
 * OID with either raw bytes or text. Every path assigns through the Value setter, which copies any
 * non-null array into a new array of the same length, so later changes to the source array do not
 * reach the stored value.
 */
using System;
using IXVEVO.Fms.CommunicationLibrary.Snmp;

namespace IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter.Variables
{
    public class NtwOctetStringSnmpVariable : NtwSnmpVariable
    {
        private Byte[] itsValueBytes;
        private NtwOctetStringSnmpVariable()
        {
        }

        public override SnmpOidType SnmpOidType
        {
            get { return SnmpOidType.OctetString; }
        }

        public override Object Value
        {
            get { return itsValueBytes; }
            set
            {
                // Null clears the stored bytes; a zero-length array is copied to a new zero-length
                // array rather than becoming null.
                if (value == null)
                {
                    itsValueBytes = null;
                }
                else
                {
                    var bytes = value as Byte[];
                    // Rejects every non-null value that is not a Byte[], including strings, so
                    // text must go through the string factory.
                    if (bytes == null)
                        throw new ArgumentNullException("value", "Value must be of type byte[]");

                    itsValueBytes = new Byte[bytes.Length];
                    bytes.CopyTo(itsValueBytes, 0);
                }
            }
        }

        #region Class helper methods
        internal static NtwOctetStringSnmpVariable Create(NetToolWorks.Snmp.SnmpVariable snmpVariable)
        {
            // Checks both the type tag and the concrete SnmpOctetStringVariable type; failing
            // either throws ArgumentException.
            if (snmpVariable.Type != NetToolWorks.Snmp.SnmpVariableType.OctetString)
                throw new ArgumentException("Invalid SNMP variable type", "snmpVariable");

            var octetStringVariable = snmpVariable as NetToolWorks.Snmp.SnmpOctetStringVariable;
            if (octetStringVariable == null)
                throw new ArgumentException("Invalid SNMP variable type", "snmpVariable");

            var ntwSnmpVariable = new NtwOctetStringSnmpVariable();
            ntwSnmpVariable.ObjectIdentifier = snmpVariable.ObjectIdentifier;
            // The setter copies ValueByteArray, so this variable keeps its own bytes.
            ntwSnmpVariable.Value = octetStringVariable.ValueByteArray;
            return ntwSnmpVariable;
        }

        internal static NtwOctetStringSnmpVariable Create(String oid, Byte[] value)
        {
            var ntwSnmpSetRequest = new NtwOctetStringSnmpVariable();
            ntwSnmpSetRequest.ObjectIdentifier = oid;
            ntwSnmpSetRequest.Value = value;
            return ntwSnmpSetRequest;
        }

        /// <summary>
        /// Text is stored as its UTF-8 bytes: "abc" gives three bytes, and a character outside
        /// ASCII such as "é" takes two. A null string gives a null value.
        /// </summary>
        internal static NtwOctetStringSnmpVariable Create(String oid, String value)
        {
            var ntwSnmpSetRequest = new NtwOctetStringSnmpVariable();
            ntwSnmpSetRequest.ObjectIdentifier = oid;
            ntwSnmpSetRequest.Value = (value != null) ? System.Text.Encoding.UTF8.GetBytes(value) : null;
            return ntwSnmpSetRequest;
        }
        #endregion
    }
}
