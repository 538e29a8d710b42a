/*
 * Wraps the Portable.Text code page 865 encoding for string and byte conversion, looking the
 * encoding up on every call; Decode copies the requested slice into a fresh buffer first, so
 * out-of-range bounds throw from Array.Copy.
 */
using System;
using Portable.Text;

namespace Mivivel.Shared.Parser
{
    public static class CodePage865
    {
        public static byte[] Encode(string str)
        {
            return Encoding.GetEncoding(865).GetBytes(str);
        }

        public static string Decode(byte[] arr, int fromIndex, int count)
        {
            var buf = new byte[count];
            Array.Copy(arr, fromIndex, buf, 0, count);
            return Encoding.GetEncoding(865).GetString(buf);
        }

        public static int GetByteCount(string str)
        {
            return Encoding.GetEncoding(865).GetByteCount(str);
        }
    }
}
