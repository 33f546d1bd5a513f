/*
 * A plain Exception subclass with no members of its own. Its three constructors pass the message
 * and inner exception straight to Exception, so callers can catch it by type.
 */
using System;

namespace LorneDex.WS800.Common.Exceptions
{
    public class CommandFormatException : Exception
    {
        public CommandFormatException() : base()
        {
        }

        public CommandFormatException(string message)
            : base(message)
        {
        }

        public CommandFormatException(string message, Exception e)
            : base(message, e)
        {
        }
    }
}
