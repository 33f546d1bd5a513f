using System;
using System.IO;
using System.Threading;
using LorneDex.WS800.Model;

namespace LorneDex.WS800.Repository.Connection
{
    /// <summary>
    /// A receiver or transmitter on a serial port (a USB virtual COM port) at 115200 baud. Subclasses
    /// give the port object and the calls on it.
    /// </summary>
    public abstract class SerialConnection : LinkConnection
    {
        protected const int BAUD_RATE = 115200;
        // How long Receive waits for the first byte before it returns null.
        private const int RECEIVE_WAIT_MS = 10;

        protected SerialConnection(string port, ReceiverMode mode, bool isTX) : base(port, mode, isTX)
        {
        }

        protected abstract int BytesToRead { get; }

        protected abstract int Read(byte[] buffer, int count);

        protected override byte[] ReceiveArrived()
        {
            if (!IsOpen)
                return null;
            var count = BytesToRead;
            if (count == 0)
            {
                Thread.Sleep(RECEIVE_WAIT_MS);
                count = BytesToRead;
            }
            if (count == 0)
                return null;
            // The count is negative once the device behind the port has gone.
            if (count < 0)
                throw new IOException($"{GetAddress()} does not answer");
            var buffer = new byte[count];
            var read = Read(buffer, count);
            if (read < count)
                Array.Resize(ref buffer, read);
            return buffer;
        }

        protected override bool IsFailure(Exception ex)
        {
            return ex is IOException || ex is UnauthorizedAccessException || ex is InvalidOperationException ||
                   ex is TimeoutException || ex is ArgumentException;
        }
    }
}
