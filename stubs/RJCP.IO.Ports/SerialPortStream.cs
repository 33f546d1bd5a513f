// Stand-in for RJCP.IO.Ports.SerialPortStream (RJCP serial library): the members RSConnection and its callers use, handing on to System.IO.Ports.SerialPort.
using System.IO.Ports;

namespace RJCP.IO.Ports
{
    /// <summary>
    /// A serial port (COM port, or a tty / pseudo-terminal path such as /dev/pts/3 on Linux).
    /// Settings may be changed before or after Open. Timeouts are in milliseconds, -1 is infinite;
    /// a Read or Write that times out throws TimeoutException, as System.IO.Ports does.
    /// </summary>
    public class SerialPortStream
    {
        private readonly SerialPort _port;

        public SerialPortStream(string port, int baud)
        {
            _port = new SerialPort(port, baud);
        }

        public int BaudRate
        {
            get { return _port.BaudRate; }
            set { _port.BaudRate = value; }
        }

        public Handshake Handshake
        {
            get { return _port.Handshake == System.IO.Ports.Handshake.RequestToSendXOnXOff ? Handshake.RtsXOn : Handshake.None; }
            set { _port.Handshake = value == Handshake.RtsXOn ? System.IO.Ports.Handshake.RequestToSendXOnXOff : System.IO.Ports.Handshake.None; }
        }

        public bool DtrEnable
        {
            get { return _port.DtrEnable; }
            set
            {
                // A pseudo-terminal (the port of a device stand-in) has no modem lines: there DTR is
                // not signalled, where System.IO.Ports would fail with "Inappropriate ioctl".
                if (_port.IsOpen && _port.PortName.StartsWith("/dev/pts/"))
                    return;
                _port.DtrEnable = value;
            }
        }

        public int ReadTimeout
        {
            get { return _port.ReadTimeout; }
            set { _port.ReadTimeout = value; }
        }

        public int WriteTimeout
        {
            get { return _port.WriteTimeout; }
            set { _port.WriteTimeout = value; }
        }

        public bool IsOpen
        {
            get { return _port.IsOpen; }
        }

        public int BytesToRead
        {
            get { return _port.BytesToRead; }
        }

        public void Open()
        {
            _port.Open();
        }

        public void Close()
        {
            _port.Close();
        }

        /// <summary>
        /// Blocks until at least one byte is there (or ReadTimeout passes) and returns how many
        /// bytes were read, at most count.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            return _port.Read(buffer, offset, count);
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            _port.Write(buffer, offset, count);
        }

        public void DiscardInBuffer()
        {
            _port.DiscardInBuffer();
        }

        public void DiscardOutBuffer()
        {
            _port.DiscardOutBuffer();
        }
    }
}
