/*
 * Contract for a byte-oriented link that opens, writes and receives raw byte arrays, closes, and
 * raises OnDisconnect with a string.
 */
using System;

namespace LorneDex.WS800.Model.Connection
{
    public interface IConnection
    {
        bool Open(bool breakable = false);
        bool Close();
        byte[] Receive();
        bool Write(byte[] buffer,bool breakable = false);
        string GetAddress();
        bool Connectable();
        void SetConnectable(bool value);
        event EventHandler<string> OnDisconnect;
    }
}
