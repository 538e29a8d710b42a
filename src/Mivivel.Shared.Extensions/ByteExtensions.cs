/*
 * Tests and changes single bits of a byte, by zero-based position or by mask; the setters change
 * the caller's byte through ref.
 */
namespace Mivivel.Shared.Extensions
{
    public static class ByteExtensions
    {
        public static bool IsBitTrue(this byte b, int bitNumber)
        {
            // Position counts from the least significant bit: bitNumber 3 gives mask 0b00001000.
            byte mask = (byte)(1 << bitNumber);
            return (b & mask) != 0;
        }

        public static bool IsBitSet(this byte register, byte bit)
        {
            // Every bit of the mask must be set: register 0b0110 with bit 0b0010 is true, with
            // 0b1010 false.
            return (register & bit) == bit;
        }

        public static void SetBitTrue(ref this byte b, int bitNumber)
        {
            byte mask = (byte)(1 << bitNumber);
            b |= mask;
        }

        public static void SetBitFalse(ref this byte b, int bitNumber)
        {
            byte mask = (byte)(1 << bitNumber);
            b &= (byte)~mask;
        }

        public static int UnsignedByteToInt(this byte b)
        {
            return (int) b & 0xff;
        }


    }
}
