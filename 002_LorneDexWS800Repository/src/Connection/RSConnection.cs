using System;
using System.IO;
using System.Reflection;
using System.Threading;
using LorneDex.WS800.Model;
using log4net;
using RJCP.IO.Ports;

namespace LorneDex.WS800.Repository.Connection
{
    /// <summary>
    /// A receiver or transmitter on a serial port (a USB virtual COM port), through RJCP's
    /// SerialPortStream. Callers change ComPort's baud rate, timeouts and handshake for the
    /// firmware updates.
    /// </summary>
    public class RSConnection : AbstractConnection
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private const int BAUD_RATE = 115200;
        // How long Receive waits for the first byte before it returns null.
        private const int RECEIVE_WAIT_MS = 10;

        private readonly string _port;
        private readonly object _lock = new object();
        private volatile bool _connectable;

        public override event EventHandler<string> OnDisconnect;

        public SerialPortStream ComPort { get; }

        public RSConnection(string port, ReceiverMode mode, bool isTX = false)
        {
            _port = port;
            Mode = mode;
            IsTX = isTX;
            ComPort = new SerialPortStream(port, BAUD_RATE);
        }

        /// <summary>
        /// Opens the port if it is not open yet. On failure a breakable call throws, otherwise it
        /// returns false.
        /// </summary>
        public override bool Open(bool breakable = false)
        {
            lock (_lock)
            {
                if (ComPort.IsOpen)
                    return true;
                try
                {
                    ComPort.Open();
                    _connectable = true;
                    logger.Info($"Opened {_port}");
                    return true;
                }
                catch (Exception ex) when (IsPortFailure(ex))
                {
                    logger.Error($"Cannot open {_port}", ex);
                    Lost();
                    if (breakable)
                        throw;
                    return false;
                }
            }
        }

        public override bool Close()
        {
            _connectable = false;
            lock (_lock)
            {
                if (ComPort.IsOpen)
                    ComPort.Close();
            }
            return true;
        }

        public override bool Connectable()
        {
            return _connectable;
        }

        public override string GetAddress()
        {
            return _port;
        }

        /// <summary>
        /// Returns the bytes that have arrived, or null when none arrive within a few milliseconds
        /// or the port is closed.
        /// </summary>
        public override byte[] Receive()
        {
            try
            {
                if (!ComPort.IsOpen)
                    return null;
                var count = ComPort.BytesToRead;
                if (count == 0)
                {
                    Thread.Sleep(RECEIVE_WAIT_MS);
                    count = ComPort.BytesToRead;
                }
                if (count == 0)
                    return null;
                // The count is negative once the device behind the port has gone.
                if (count < 0)
                    throw new IOException($"{_port} does not answer");
                var buffer = new byte[count];
                var read = ComPort.Read(buffer, 0, count);
                if (read < count)
                    Array.Resize(ref buffer, read);
                return buffer;
            }
            catch (Exception ex) when (IsPortFailure(ex))
            {
                logger.Error($"Cannot read from {_port}", ex);
                Lost();
                return null;
            }
        }

        public override void SetConnectable(bool value)
        {
            _connectable = value;
        }

        /// <summary>
        /// Opens the port when needed and writes the whole buffer. On failure the port is closed and
        /// OnDisconnect raised; a breakable call then throws, otherwise it returns false.
        /// </summary>
        public override bool Write(byte[] buffer, bool breakable = false)
        {
            if (!Open(breakable))
                return false;
            try
            {
                ComPort.Write(buffer, 0, buffer.Length);
                return true;
            }
            catch (Exception ex) when (IsPortFailure(ex))
            {
                logger.Error($"Cannot write to {_port}", ex);
                Lost();
                if (breakable)
                    throw;
                return false;
            }
        }

        /// <summary>
        /// Closes the port; the first loss of a working link raises OnDisconnect with the port name.
        /// </summary>
        private void Lost()
        {
            var wasConnectable = _connectable;
            _connectable = false;
            try
            {
                ComPort.Close();
            }
            catch (Exception ex)
            {
                logger.Debug($"Closing {_port}", ex);
            }
            if (wasConnectable)
                OnDisconnect?.Invoke(this, _port);
        }

        private static bool IsPortFailure(Exception ex)
        {
            return ex is IOException || ex is UnauthorizedAccessException || ex is InvalidOperationException ||
                   ex is TimeoutException || ex is ArgumentException;
        }
    }
}
