/*
 * An abstract base that implements IConnection by holding two settable properties, a receiver mode
 * and a TX flag, and leaves every transport operation to subclasses: opening, closing, writing,
 * receiving, reporting the address, the connectable state and the disconnect event.
 */
using System;
using LorneDex.WS800.Model;

using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.Connection;
using log4net;

namespace LorneDex.WS800.Repository.Connection
{
    public abstract class AbstractConnection : IConnection
    {
        public ReceiverMode Mode { get; set; }
        public bool IsTX { get; set; }

        public abstract event EventHandler<string> OnDisconnect;

        public abstract bool Close();

        public abstract bool Connectable();

        public abstract string GetAddress();


        public abstract bool Open(bool breakable = false);

        public abstract byte[] Receive();

        public abstract void SetConnectable(bool value);

        public abstract bool Write(byte[] buffer, bool breakable = false);
    }
}
