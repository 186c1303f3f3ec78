/*
 * Maps the fixed header that starts every device packet: version, request and response codes, a
 * reserved byte, then a 32-bit CRC at offset 4 and a 32-bit size at offset 8, twelve bytes in all.
 * PacketReader copies raw header bytes onto this struct, so the field offsets must match that byte
 * layout. Multi-byte values take the host's native byte order.
 */
using System.Runtime.InteropServices;

namespace IXVEVO.Fms.Connector.Ext.DeviceAnnouncementListener
{
    [StructLayout(LayoutKind.Explicit, Size = 4, CharSet = CharSet.Auto)]
    public struct PacketHeader
    {
        [FieldOffset(0)] 
        private byte version;
        [FieldOffset(1)] 
        private byte requestEnum;
        [FieldOffset(2)] 
        private byte responseEnum;
        [FieldOffset(3)] 
        private byte reserved;
        [FieldOffset(4)] 
        private uint crc;
        [FieldOffset(8)] 
        private uint size;

        public byte Version {
            get { return this.version; }
            set { this.version = value; }
        }

        public byte ResponseEnum {
            get { return this.responseEnum; }
            set { this.responseEnum = value; }
        }

        public byte RequestEnum {
            get { return this.requestEnum; }
            set { this.requestEnum = value; }
        }

        public uint Crc {
            get { return this.crc; }
            set { this.crc = value; }
        }

        public uint Size {
            get { return this.size; }
            set { this.size = value; }
        }

        public byte Reserved {
            get { return this.reserved; }
            set { this.reserved = value; }
        }

        /// <summary>
        /// Two headers are equal when Version, Crc and Size match; the request, response and
        /// reserved bytes are ignored. A null argument gives false through the nullable Version
        /// comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            if ((Version != ((PacketHeader?)obj)?.Version) 
                || Crc != ((PacketHeader)obj).Crc 
                || Size != ((PacketHeader)obj).Size )
                return false;
            else
                return true;
        }

        public static bool operator ==(PacketHeader obj1, PacketHeader obj2)
        {
            return obj1.Equals(obj2);
        }

        public static bool operator !=(PacketHeader obj1, PacketHeader obj2)
        {
            return !(obj1.Equals(obj2));
        }

        /// <summary>
        /// Hashes only the CRC, which stays consistent with Equals because equal headers always
        /// share a CRC.
        /// </summary>
        public override int GetHashCode()
        {
            return unchecked(17 * 23) + this.crc.GetHashCode();
        }
    }

}
