/*
 * Contract for turning a command byte and its byte array into parsed values, and for building
 * bytes from values.
 */
using System.Collections.Generic;

namespace Mivivel.Shared.Parser
{
    public interface IXPortParserIcdParser
    {
         int InterfaceVersion { get; }

         Dictionary<byte, byte[]> CommandArray { get; }

         XportParsableValuesDto Parse(byte cmd, byte[] arr);

         byte[] Create(byte cmd, XportCreatableValuesDto values);
    }
}
