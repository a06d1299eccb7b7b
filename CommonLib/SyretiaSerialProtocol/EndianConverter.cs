/*
 * Reads and writes 16- and 32-bit unsigned values in either byte order, with no checks on array
 * bounds.
 */
namespace CommonLib.SyretiaSerialProtocol
{
    /// <summary>
    /// Reads and writes unsigned integers in a chosen byte order; bigEndian true puts the most
    /// significant byte first.
    /// </summary>
    public static class EndianConverter
    {
        public static ushort SwapUInt16(ushort value)
        {
            // For example, 0x1234 becomes 0x3412; the cast drops the bits pushed above 16 by the
            // left shift.
            return (ushort)((value >> 8) | (value << 8));
        }

        public static ushort ToUInt16(byte[] array, int offset, bool bigEndian)
        {
            if (bigEndian)
            {
                return (ushort)((array[offset] << 8) | array[offset + 1]);
            }
            return (ushort)(array[offset] | (array[offset + 1] << 8));
        }

        public static uint ToUInt32(byte[] array, int offset, bool bigEndian)
        {
            uint result = 0;
            for (int i = 0; i < 4; i++)
            {
                // Big endian walks offset to offset+3, little endian walks backwards; each byte
                // shifts in at the bottom. For bytes 12 34 56 78, big endian gives 0x12345678 and
                // little endian gives 0x78563412.
                int index = bigEndian ? offset + i : offset + 3 - i;
                result = (result << 8) | array[index];
            }
            return result;
        }

        public static byte[] ToByteArray(ushort value, bool bigEndian)
        {
            if (bigEndian)
            {
                return new byte[] { (byte)(value >> 8), (byte)value };
            }
            return new byte[] { (byte)value, (byte)(value >> 8) };
        }

        public static byte[] ToByteArray(uint value, bool bigEndian)
        {
            byte[] bytes = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                // i is the byte's significance, so big endian puts the least significant byte at
                // index 3.
                int index = bigEndian ? 3 - i : i;
                bytes[index] = (byte)(value >> (8 * i));
            }
            return bytes;
        }
    }
}
