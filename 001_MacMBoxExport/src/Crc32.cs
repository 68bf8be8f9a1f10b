/*
 * Computes the standard reflected CRC-32 of a whole byte array, rebuilding the 256-entry lookup
 * table on every call.
 */
namespace MacMBoxExport
{
    public class Crc32
    {
        public Crc32()
        {
        }

        public static uint CountCrc(byte[] pBuf)
        {
            unchecked
            {
                uint[] r = new uint[0x100];
                for (int i = 0x00; i < 0x100; i++)
                {
                    uint t = (uint)i;
                    for (int k = 8; k > 0; k--)
                        t = t % 2 == 1 ? (t >> 1) ^ 0xEDB88320 : t >> 1;
                    r[i] = t;
                }

                uint[] c = r;
                uint e = 0xFFFFFFFF;
                for (int g = 0x00; g < pBuf.Length; g += 0x01)
                {
                    // The running value starts as all ones and is inverted on return, so an empty
                    // array gives 0; each byte picks a table entry through the running value's low
                    // byte.
                    e = c[(e ^ pBuf[g]) & 0xFF] ^ (e >> 8);
                }

                return e ^ 0xFFFFFFFF;
            }
        }
    }
}
