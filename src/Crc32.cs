/*
 * Computes the standard CRC-32 checksum used by PNG and zlib over a byte array, using a 256-entry
 * lookup table that the static constructor builds once.
 */
namespace Majis2
{
    public static class Crc32
    {
        private static readonly uint[] Table;

        static Crc32()
        {
            Table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int j = 0; j < 8; j++)
                {
                    if ((c & 1) != 0) c = 0xEDB88320u ^ (c >> 1);
                    else c >>= 1;
                }
                Table[i] = c;
            }
        }

        public static uint Calculate(byte[] bytes)
        {
            uint crc = 0xffffffff;
            for (int i = 0; i < bytes.Length; i++)
            {
                // The low byte of crc XOR the input byte picks a table entry, which is folded into
                // the remaining shifted bits; starting from all ones and inverting at the end
                // gives the standard CRC-32 result.
                crc = Table[(crc ^ bytes[i]) & 0xff] ^ (crc >> 8);
            }
            return crc ^ 0xffffffff;
        }
    }
}
