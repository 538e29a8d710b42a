/*
 * Exception type for parse failures, with empty, message-only and message-plus-inner constructors
 * that pass straight through to Exception.
 */
#region

using System;

#endregion

namespace Mivivel.Shared.Parser
{
    public class ParseException : Exception
    {
        public ParseException()
        {
        }

        public ParseException(string message)
            : base(message)
        {
        }

        public ParseException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
