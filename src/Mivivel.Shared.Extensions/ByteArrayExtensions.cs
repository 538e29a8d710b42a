/*
 * Fills, reverses in place, or hex-formats byte arrays.
 */
using System;

namespace Mivivel.Shared.Extensions
{
    public static class ByteArrayExtensions
    {
        public static void ZeroWith(this byte[] inArr, byte zeroWith)
        {
            for (int i = 0; i < inArr.Length; i++)
                inArr[i] = zeroWith;
        }

        public static byte[] ReverseArray(this byte[] inArr)
        {
            Array.Reverse(inArr);
            // The array is reversed in place and the same instance is returned, so the caller's
            // array changes too.
            return inArr;
        }

        public static string ToHexString(this byte[] bytes)
        {
            // BitConverter gives "0A-FF"; dropping the dashes yields "0AFF".
            return BitConverter.ToString(bytes).Replace("-", string.Empty);
        }
    }
}
