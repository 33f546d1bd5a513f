using LorneDex.WS800.Model;
using RJCP.IO.Ports;

namespace LorneDex.WS800.Repository.Connection
{
    /// <summary>
    /// A receiver or transmitter on a serial port (a USB virtual COM port), through RJCP's
    /// SerialPortStream. Callers change ComPort's baud rate, timeouts and handshake for the
    /// firmware updates.
    /// </summary>
    public class RSConnection : SerialConnection
    {
        public SerialPortStream ComPort { get; }

        public RSConnection(string port, ReceiverMode mode, bool isTX) : base(port, mode, isTX)
        {
            ComPort = new SerialPortStream(port, BAUD_RATE);
        }

        protected override bool IsOpen => ComPort.IsOpen;
        protected override void OpenLink() => ComPort.Open();
        protected override void CloseLink() => ComPort.Close();
        protected override int BytesToRead => ComPort.BytesToRead;
        protected override int Read(byte[] buffer, int count) => ComPort.Read(buffer, 0, count);
        protected override void WriteLink(byte[] buffer) => ComPort.Write(buffer, 0, buffer.Length);
    }
}
