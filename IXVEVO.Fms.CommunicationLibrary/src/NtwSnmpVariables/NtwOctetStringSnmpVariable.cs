/*
 * Holds an octet string as raw bytes. Create requires both a Type of OctetString and that the
 * object is an SnmpOctetStringVariable. It then stores the OID and a copy of ValueByteArray
 * through SetValue.
 */
using NetToolWorks.Snmp;

// ReSharper disable once CheckNamespace
namespace IXVEVO.Fms.CommunicationLibrary.NtwSnmpVariables
{

    public class NtwOctetStringSnmpVariable : NtwSnmpVariable
    {
        private byte[] itsValueBytes;
        /// <summary>
        /// Returns the stored array itself, not a copy, so writes into it change this variable.
        /// </summary>
        public byte[] GetValueBytes()
        {
            return this.itsValueBytes;
        }

        public void SetValue(byte[] snmpValue)
        {
            // Null stays null. Otherwise a new array of the same length is filled, so for a 4-byte
            // input, later changes to the caller's array do not reach the stored copy.
            if (snmpValue == null)
            {
                this.itsValueBytes = null;
            }
            else
            {
                this.itsValueBytes = new byte[snmpValue.Length];
                snmpValue.CopyTo(this.itsValueBytes, 0);
            }
        }

        internal static NtwOctetStringSnmpVariable Create(SnmpVariable snmpVariable)
        {
            if (snmpVariable.Type != SnmpVariableType.OctetString)
            {
                throw new System.ArgumentException("Invalid SNMP variable type", "snmpVariable");
            }

            var snmpOctetStringVariable = snmpVariable as SnmpOctetStringVariable;

            if (snmpOctetStringVariable == null)
            {
                throw new System.ArgumentException("Invalid SNMP variable type", "snmpVariable");
            }

            var ntwSnmpVariable = new NtwOctetStringSnmpVariable
            {
                ObjectIdentifier = snmpVariable.ObjectIdentifier,
                SnmpOidType = SnmpOidType.OctetString
            };

            ntwSnmpVariable.SetValue(snmpOctetStringVariable.ValueByteArray);

            return ntwSnmpVariable;
        }
    }
}
