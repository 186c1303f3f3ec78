// Stand-in for the NetToolWorks SNMP library: the BER (ASN.1 basic encoding rules) codec that its
// message classes use on the wire.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NetToolWorks.Snmp
{
    internal static class Ber
    {
        public const byte Integer = 0x02, OctetString = 0x04, Null = 0x05, Oid = 0x06, Sequence = 0x30;

        public static byte[] Tlv(byte tag, byte[] content)
        {
            var stream = new MemoryStream();
            stream.WriteByte(tag);
            if (content.Length < 0x80)
            {
                stream.WriteByte((byte)content.Length);
            }
            else
            {
                var length = BitConverter.GetBytes(content.Length).Reverse().SkipWhile(b => b == 0).ToArray();
                stream.WriteByte((byte)(0x80 | length.Length));
                stream.Write(length, 0, length.Length);
            }
            stream.Write(content, 0, content.Length);
            return stream.ToArray();
        }

        public static byte[] Concat(IEnumerable<byte[]> parts)
        {
            return parts.SelectMany(p => p).ToArray();
        }

        public static byte[] EncodeInteger(long value)
        {
            var bytes = new List<byte>(BitConverter.GetBytes(value).Reverse());
            // Drop leading bytes that only repeat the sign.
            while (bytes.Count > 1 && ((bytes[0] == 0 && bytes[1] < 0x80) || (bytes[0] == 0xFF && bytes[1] >= 0x80)))
            {
                bytes.RemoveAt(0);
            }
            return bytes.ToArray();
        }

        public static byte[] EncodeUnsigned(ulong value)
        {
            var bytes = new List<byte>(BitConverter.GetBytes(value).Reverse().SkipWhile(b => b == 0));
            if (bytes.Count == 0 || bytes[0] >= 0x80)
            {
                bytes.Insert(0, 0);
            }
            return bytes.ToArray();
        }

        public static long DecodeInteger(byte[] content)
        {
            if (content.Length == 0 || content.Length > 8) throw new SnmpException("Invalid INTEGER length " + content.Length);
            long value = (sbyte)content[0];
            for (int i = 1; i < content.Length; i++) value = (value << 8) | content[i];
            return value;
        }

        public static ulong DecodeUnsigned(byte[] content)
        {
            if (content.Length == 0 || content.Length > 9) throw new SnmpException("Invalid unsigned length " + content.Length);
            ulong value = 0;
            foreach (var b in content) value = (value << 8) | b;
            return value;
        }

        public static byte[] EncodeOid(string oid)
        {
            var arcs = oid.Trim('.').Split('.').Select(ulong.Parse).ToArray();
            if (arcs.Length < 2) throw new SnmpException("Invalid object identifier " + oid);
            var bytes = new List<byte>();
            foreach (var arc in new[] { arcs[0] * 40 + arcs[1] }.Concat(arcs.Skip(2)))
            {
                var group = new List<byte> { (byte)(arc & 0x7F) };
                for (var rest = arc >> 7; rest > 0; rest >>= 7) group.Insert(0, (byte)(0x80 | (rest & 0x7F)));
                bytes.AddRange(group);
            }
            return bytes.ToArray();
        }

        public static string DecodeOid(byte[] content)
        {
            var arcs = new List<ulong>();
            ulong arc = 0;
            foreach (var b in content)
            {
                arc = (arc << 7) | (uint)(b & 0x7F);
                if ((b & 0x80) == 0)
                {
                    arcs.Add(arc);
                    arc = 0;
                }
            }
            if (arcs.Count == 0) throw new SnmpException("Empty object identifier");
            var first = Math.Min(arcs[0] / 40, 2);
            return string.Join(".", new[] { first, arcs[0] - first * 40 }.Concat(arcs.Skip(1)));
        }
    }

    /// <summary>Reads tag/length/value triples from a buffer.</summary>
    internal class BerReader
    {
        private readonly byte[] data;
        private int position;
        private readonly int end;

        public BerReader(byte[] data) : this(data, 0, data.Length) { }

        private BerReader(byte[] data, int start, int end)
        {
            this.data = data;
            position = start;
            this.end = end;
        }

        public bool AtEnd => position >= end;

        public byte[] Read(out byte tag)
        {
            if (position + 2 > end) throw new SnmpException("Truncated BER data");
            tag = data[position++];
            int length = data[position++];
            if ((length & 0x80) != 0)
            {
                int count = length & 0x7F;
                if (count == 0 || count > 4 || position + count > end) throw new SnmpException("Invalid BER length");
                length = 0;
                for (int i = 0; i < count; i++) length = (length << 8) | data[position++];
            }
            if (length < 0 || position + length > end) throw new SnmpException("Truncated BER data");
            var content = new byte[length];
            Array.Copy(data, position, content, 0, length);
            position += length;
            return content;
        }

        public byte[] Read(byte expectedTag)
        {
            var content = Read(out byte tag);
            if (tag != expectedTag) throw new SnmpException(string.Format("Expected BER tag 0x{0:X2}, found 0x{1:X2}", expectedTag, tag));
            return content;
        }
    }
}
