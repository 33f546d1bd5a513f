using System.IO.Ports;
using LorneDex.WS800.Model;

namespace LorneDex.WS800.Repository.Connection
{
    /// <summary>
    /// A serial link through System.IO.Ports.SerialPort, made directly by the firmware updates that
    /// set ComPort's handshake and listen to its DataReceived event. The port opens on the first
    /// Write.
    /// </summary>
    public class SystemRSConnection : SerialConnection
    {
        public SerialPort ComPort { get; }

        public SystemRSConnection(string port, ReceiverMode mode, bool isTX = false) : base(port, mode, isTX)
        {
            ComPort = new SerialPort(port, BAUD_RATE);
        }

        protected override bool IsOpen => ComPort.IsOpen;
        protected override void OpenLink() => ComPort.Open();
        protected override void CloseLink() => ComPort.Close();
        protected override int BytesToRead => ComPort.BytesToRead;
        protected override int Read(byte[] buffer, int count) => ComPort.Read(buffer, 0, count);
        protected override void WriteLink(byte[] buffer) => ComPort.Write(buffer, 0, buffer.Length);
    }
}
