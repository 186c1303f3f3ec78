// Stand-in for the NetToolWorks SNMP library: the variable (varbind) types, with their BER value
// encodings. Enum names carry the aliases that the callers use (IpAddress/IPAddress, NSAP/NSAPAddress).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;

namespace NetToolWorks.Snmp
{
    public enum SnmpVariableType
    {
        Counter32,
        Counter64,
        EndOfMibViewException,
        Gauge32,
        IPAddress,
        IpAddress = IPAddress,
        Integer,
        NSAP,
        NSAPAddress = NSAP,
        NoSuchInstanceException,
        NoSuchObjectException,
        Null,
        ObjectIdentifier,
        OctetString,
        Opaque,
        TimeTicks,
        UnsignedInteger,
        EndOfMibView = EndOfMibViewException,
        Nsap = NSAP,
        NoSuchInstance = NoSuchInstanceException,
        NoSuchObject = NoSuchObjectException,
        Unsigned32 = UnsignedInteger,
    }

    public class SnmpException : Exception
    {
        public SnmpException(string message) : base(message) { }
    }

    public abstract class SnmpVariable
    {
        protected SnmpVariable(string objectIdentifier, SnmpVariableType type)
        {
            ObjectIdentifier = objectIdentifier;
            Type = type;
        }

        public string ObjectIdentifier { get; }

        public SnmpVariableType Type { get; }

        internal abstract byte Tag { get; }

        internal virtual byte[] EncodeValue() => new byte[0];

        internal byte[] Encode()
        {
            return Ber.Tlv(Ber.Sequence, Ber.Concat(new[] { Ber.Tlv(Ber.Oid, Ber.EncodeOid(ObjectIdentifier)), Ber.Tlv(Tag, EncodeValue()) }));
        }

        internal static SnmpVariable Decode(byte[] varbind)
        {
            var reader = new BerReader(varbind);
            var oid = Ber.DecodeOid(reader.Read(Ber.Oid));
            var content = reader.Read(out byte tag);
            switch (tag)
            {
                case 0x02: return new SnmpIntegerVariable(oid, checked((int)Ber.DecodeInteger(content)));
                case 0x04: return new SnmpOctetStringVariable(oid, content);
                case 0x05: return new SnmpNullVariable(oid);
                case 0x06: return new SnmpObjectIdentifierVariable(oid, Ber.DecodeOid(content));
                case 0x40: return new SnmpIPAddressVariable(oid, new IPAddress(content).ToString());
                case 0x41: return new SnmpCounter32Variable(oid, checked((uint)Ber.DecodeUnsigned(content)));
                case 0x42: return new SnmpGauge32Variable(oid, checked((uint)Ber.DecodeUnsigned(content)));
                case 0x43: return new SnmpTimeTicksVariable(oid, checked((uint)Ber.DecodeUnsigned(content)));
                case 0x44: return new SnmpOpaqueVariable(oid, SnmpOpaqueVariable.ToHex(content));
                case 0x45: return new SnmpNSAPVariable(oid, content);
                case 0x46: return new SnmpCounter64Variable(oid, Ber.DecodeUnsigned(content));
                case 0x47: return new SnmpUnsignedIntegerVariable(oid, checked((uint)Ber.DecodeUnsigned(content)));
                case 0x80: return new SnmpNoSuchObjectExceptionVariable(oid);
                case 0x81: return new SnmpNoSuchInstanceExceptionVariable(oid);
                case 0x82: return new SnmpEndOfMibViewExceptionVariable(oid);
                default: throw new SnmpException(string.Format("Unknown variable type 0x{0:X2} for {1}", tag, oid));
            }
        }
    }

    public class SnmpVariableCollection : IEnumerable<SnmpVariable>
    {
        private readonly List<SnmpVariable> variables = new List<SnmpVariable>();

        public int Count => variables.Count;

        public SnmpVariable this[int index] => variables[index];

        public void Add(SnmpVariable variable) => variables.Add(variable);

        public IEnumerator<SnmpVariable> GetEnumerator() => variables.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SnmpIntegerVariable : SnmpVariable
    {
        public SnmpIntegerVariable(string oid, int value) : base(oid, SnmpVariableType.Integer) { Value = value; }
        public int Value { get; }
        internal override byte Tag => 0x02;
        internal override byte[] EncodeValue() => Ber.EncodeInteger(Value);
    }

    public abstract class SnmpUnsigned32Variable : SnmpVariable
    {
        private readonly byte tag;
        protected SnmpUnsigned32Variable(string oid, uint value, SnmpVariableType type, byte tag) : base(oid, type) { Value = value; this.tag = tag; }
        public uint Value { get; }
        internal override byte Tag => tag;
        internal override byte[] EncodeValue() => Ber.EncodeUnsigned(Value);
    }

    public class SnmpCounter32Variable : SnmpUnsigned32Variable
    {
        public SnmpCounter32Variable(string oid, uint value) : base(oid, value, SnmpVariableType.Counter32, 0x41) { }
    }

    public class SnmpGauge32Variable : SnmpUnsigned32Variable
    {
        public SnmpGauge32Variable(string oid, uint value) : base(oid, value, SnmpVariableType.Gauge32, 0x42) { }
    }

    public class SnmpTimeTicksVariable : SnmpUnsigned32Variable
    {
        public SnmpTimeTicksVariable(string oid, uint value) : base(oid, value, SnmpVariableType.TimeTicks, 0x43) { }
    }

    public class SnmpUnsignedIntegerVariable : SnmpUnsigned32Variable
    {
        public SnmpUnsignedIntegerVariable(string oid, uint value) : base(oid, value, SnmpVariableType.UnsignedInteger, 0x47) { }
    }

    public class SnmpCounter64Variable : SnmpVariable
    {
        public SnmpCounter64Variable(string oid, ulong value) : base(oid, SnmpVariableType.Counter64) { Value = value; }
        public ulong Value { get; }
        internal override byte Tag => 0x46;
        internal override byte[] EncodeValue() => Ber.EncodeUnsigned(Value);
    }

    public class SnmpIPAddressVariable : SnmpVariable
    {
        public SnmpIPAddressVariable(string oid, string value) : base(oid, SnmpVariableType.IPAddress) { Value = value; }
        public string Value { get; }
        internal override byte Tag => 0x40;
        internal override byte[] EncodeValue() => IPAddress.Parse(Value).GetAddressBytes();
    }

    public class SnmpObjectIdentifierVariable : SnmpVariable
    {
        public SnmpObjectIdentifierVariable(string oid, string value) : base(oid, SnmpVariableType.ObjectIdentifier) { Value = value; }
        public string Value { get; }
        internal override byte Tag => 0x06;
        internal override byte[] EncodeValue() => Ber.EncodeOid(Value);
    }

    public class SnmpOctetStringVariable : SnmpVariable
    {
        public SnmpOctetStringVariable(string oid, byte[] value) : base(oid, SnmpVariableType.OctetString) { ValueByteArray = value ?? new byte[0]; }
        public byte[] ValueByteArray { get; }
        internal override byte Tag => 0x04;
        internal override byte[] EncodeValue() => ValueByteArray;
    }

    public class SnmpNSAPVariable : SnmpVariable
    {
        public SnmpNSAPVariable(string oid, byte[] value) : base(oid, SnmpVariableType.NSAP) { ValueByteArray = value ?? new byte[0]; }
        public SnmpNSAPVariable(string oid, string value) : this(oid, value == null ? null : Encoding.UTF8.GetBytes(value)) { }
        public byte[] ValueByteArray { get; }
        internal override byte Tag => 0x45;
        internal override byte[] EncodeValue() => ValueByteArray;

        /// <summary>The address bytes as a hexadecimal string, the form the older callers read.</summary>
        public string Value => SnmpOpaqueVariable.ToHex(ValueByteArray);
    }

    /// <summary>Opaque data; Value holds its bytes as a hexadecimal string.</summary>
    public class SnmpOpaqueVariable : SnmpVariable
    {
        public SnmpOpaqueVariable(string oid, string value) : base(oid, SnmpVariableType.Opaque) { Value = value ?? string.Empty; }
        public string Value { get; }
        internal override byte Tag => 0x44;
        internal override byte[] EncodeValue() =>
            Enumerable.Range(0, Value.Length / 2).Select(i => byte.Parse(Value.Substring(i * 2, 2), NumberStyles.HexNumber)).ToArray();
        internal static string ToHex(byte[] bytes) => string.Concat(bytes.Select(b => b.ToString("X2")));
    }

    public class SnmpNullVariable : SnmpVariable
    {
        public SnmpNullVariable(string oid) : base(oid, SnmpVariableType.Null) { }
        internal override byte Tag => 0x05;
    }

    public class SnmpNoSuchObjectExceptionVariable : SnmpVariable
    {
        public SnmpNoSuchObjectExceptionVariable(string oid) : base(oid, SnmpVariableType.NoSuchObjectException) { }
        internal override byte Tag => 0x80;
    }

    public class SnmpNoSuchInstanceExceptionVariable : SnmpVariable
    {
        public SnmpNoSuchInstanceExceptionVariable(string oid) : base(oid, SnmpVariableType.NoSuchInstanceException) { }
        internal override byte Tag => 0x81;
    }

    public class SnmpEndOfMibViewExceptionVariable : SnmpVariable
    {
        public SnmpEndOfMibViewExceptionVariable(string oid) : base(oid, SnmpVariableType.EndOfMibViewException) { }
        internal override byte Tag => 0x82;
    }
}
