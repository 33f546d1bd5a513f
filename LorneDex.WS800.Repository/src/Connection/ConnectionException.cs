/*
 * An Exception subclass whose two constructors, parameterless and with a message, pass straight to
 * the base class.
 */
using System;

namespace LorneDex.WS800.Repository.Connection
{
    public class ConnectionException : Exception
    {
        public ConnectionException(): base()
        {

        }
        public ConnectionException(string message) : base(message)
        {
        }
    }
}
