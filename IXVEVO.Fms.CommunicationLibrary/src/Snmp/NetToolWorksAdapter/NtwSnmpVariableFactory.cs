/*
 * Implements ISnmpVariableFactory by forwarding each OID and value unchanged to the static Create
 * method of the matching Ntw variable class. The exception-style kinds (EndOfMibView,
 * NoSuchInstance and NoSuchObject) and Null take only an OID.
 */
namespace IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter
{
    using Variables;

    internal class NtwSnmpVariableFactory : ISnmpVariableFactory
    {
        public ISnmpVariable CreateCounter32(string oid, object value)
        {
            return NtwCounter32SnmpVariable.Create(oid, value);
        }

        public ISnmpVariable CreateCounter64(string oid, object value)
        {
            return NtwCounter64SnmpVariable.Create(oid, value);
        }

        public ISnmpVariable CreateEndOfMibViewException(string oid)
        {
            return NtwEndOfMibViewExceptionSnmpVariable.Create(oid);
        }

        public ISnmpVariable CreateGauge32(string oid, object value)
        {
            return NtwGauge32SnmpVariable.Create(oid, value);
        }

        /// <summary>
        /// Integer takes a typed int. The counter, gauge, time-ticks and unsigned kinds take an
        /// untyped object, and converting it is left to the variable class.
        /// </summary>
        public ISnmpVariable CreateInteger(string oid, int value)
        {
            return NtwIntegerSnmpVariable.Create(oid, value);
        }

        /// <summary>
        /// The address is passed on as a string, and parsing it is left to
        /// NtwIPAddressSnmpVariable.Create.
        /// </summary>
        public ISnmpVariable CreateIPAddress(string oid, string address)
        {
            return NtwIPAddressSnmpVariable.Create(oid, address);
        }

        public ISnmpVariable CreateNoSuchInstanceException(string oid)
        {
            return NtwNoSuchInstanceExceptionSnmpVariable.Create(oid);
        }

        public ISnmpVariable CreateNoSuchObjectException(string oid)
        {
            return NtwNoSuchObjectExceptionSnmpVariable.Create(oid);
        }

        /// <summary>
        /// Nsap and OctetString have byte-array and string overloads, and each passes the value on
        /// with its static type.
        /// </summary>
        public ISnmpVariable CreateNsap(string oid, byte[] value)
        {
            return NtwNsapSnmpVariable.Create(oid, value);
        }

        public ISnmpVariable CreateNsap(string oid, string value)
        {
            return NtwNsapSnmpVariable.Create(oid, value);
        }

        public ISnmpVariable CreateNull(string oid)
        {
            return NtwNullSnmpVariable.Create(oid);
        }

        public ISnmpVariable CreateObjectIdentifier(string oid, string value)
        {
            return NtwObjectIdentifierSnmpVariable.Create(oid, value);
        }

        public ISnmpVariable CreateOctetString(string oid, byte[] value)
        {
            return NtwOctetStringSnmpVariable.Create(oid, value);
        }

        public ISnmpVariable CreateOctetString(string oid, string value)
        {
            return NtwOctetStringSnmpVariable.Create(oid, value);
        }

        public ISnmpVariable CreateOpaque(string oid, string value)
        {
            // ReSharper disable RedundantCast
            return NtwOpaqueSnmpVariable.Create(oid, (object)value);
            // ReSharper restore RedundantCast
        }

        public ISnmpVariable CreateTimeTicks(string oid, object value)
        {
            return NtwTimeTicksSnmpVariable.Create(oid, value);
        }

        public ISnmpVariable CreateUnsignedInteger(string oid, object value)
        {
            return NtwUnsignedIntegerSnmpVariable.Create(oid, value);
        }
    }
}
