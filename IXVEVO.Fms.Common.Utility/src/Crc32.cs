namespace IXVEVO.Fms.Common.Utility
{
    /// <summary>
    /// The CRC-32 of IEEE 802.3 (as in zip and PNG), computed over the bytes given since the last Reset.
    /// </summary>
    public class Crc32
    {
        private static readonly uint[] Table = CreateTable();

        private uint crc = 0xFFFFFFFF;

        public long Value => crc ^ 0xFFFFFFFF;

        public void Reset()
        {
            crc = 0xFFFFFFFF;
        }

        public void Update(byte[] buffer)
        {
            foreach (byte b in buffer)
            {
                crc = Table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
        }

        private static uint[] CreateTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }

                table[n] = c;
            }

            return table;
        }
    }
}
