/*
 * Maps an interface version byte to its parser: IsSupported accepts 13 to 16, and Create returns a
 * new parser for those same four values on each call and null for any other.
 */
using System.Linq;

namespace Mivivel.Shared.Parser
{
    public static class XportParserProvider
    {
        public static bool IsSupported(byte icdVersion)
        {
            var results = new byte[] { 13, 14, 15, 16 };
            return results.Any(x => x == icdVersion);
        }

        public static IXPortParserIcdParser Create(byte icdVersion)
        {
            switch (icdVersion)
            {
                case 13:
                    return new XPortParserIcd13();
                case 14:
                    return new XPortParserIcd14();
                case 15:
                    return new XPortParserIcd15();
                case 16:
                    return new XPortParserIcd16();
                default:
                    return null;
            }
        }
    }
}
