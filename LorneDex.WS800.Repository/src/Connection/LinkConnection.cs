using System;
using System.Reflection;
using LorneDex.WS800.Model;
using log4net;

namespace LorneDex.WS800.Repository.Connection
{
    /// <summary>
    /// What the serial and network connections share: the address, the connectable flag, opening on
    /// Write, and losing the link on a failure: it is closed, and the first loss of a working link
    /// raises OnDisconnect with the address. Subclasses give the link: how it opens, closes, reads and
    /// writes, and which exceptions mean it failed.
    /// </summary>
    public abstract class LinkConnection : AbstractConnection
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly string _address;
        private readonly object _lock = new object();
        private volatile bool _connectable;

        public override event EventHandler<string> OnDisconnect;

        protected LinkConnection(string address, ReceiverMode mode, bool isTX)
        {
            _address = address;
            Mode = mode;
            IsTX = isTX;
        }

        protected abstract bool IsOpen { get; }

        protected abstract void OpenLink();

        protected abstract void CloseLink();

        /// <summary>
        /// The bytes that have arrived, or null when none arrive within a few milliseconds or the
        /// link is closed.
        /// </summary>
        protected abstract byte[] ReceiveArrived();

        protected abstract void WriteLink(byte[] buffer);

        /// <summary>
        /// Whether the exception means the link failed (it is then lost) rather than a fault.
        /// </summary>
        protected abstract bool IsFailure(Exception ex);

        /// <summary>
        /// What a breakable Write throws for the failure: the failure itself unless overridden.
        /// </summary>
        protected virtual Exception BreakingError(Exception ex)
        {
            return ex;
        }

        /// <summary>
        /// Opens the link if it is not open yet. On failure a breakable call throws, otherwise it
        /// returns false.
        /// </summary>
        public override bool Open(bool breakable = false)
        {
            lock (_lock)
            {
                if (IsOpen)
                    return true;
                try
                {
                    OpenLink();
                    _connectable = true;
                    logger.Info($"Opened {_address}");
                    return true;
                }
                catch (Exception ex) when (IsFailure(ex))
                {
                    logger.Error($"Cannot open {_address}", ex);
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
                CloseLink();
            }
            return true;
        }

        public override bool Connectable()
        {
            return _connectable;
        }

        public override string GetAddress()
        {
            return _address;
        }

        public override byte[] Receive()
        {
            try
            {
                return ReceiveArrived();
            }
            catch (Exception ex) when (IsFailure(ex))
            {
                logger.Error($"Cannot read from {_address}", ex);
                Lost();
                return null;
            }
        }

        public override void SetConnectable(bool value)
        {
            _connectable = value;
        }

        /// <summary>
        /// Opens the link when needed and writes the whole buffer. On failure the link is lost; a
        /// breakable call then throws, otherwise it returns false.
        /// </summary>
        public override bool Write(byte[] buffer, bool breakable = false)
        {
            if (!Open(breakable))
                return false;
            try
            {
                WriteLink(buffer);
                return true;
            }
            catch (Exception ex) when (IsFailure(ex))
            {
                logger.Error($"Cannot write to {_address}", ex);
                Lost();
                if (!breakable)
                    return false;
                var error = BreakingError(ex);
                if (error == ex)
                    throw;
                throw error;
            }
        }

        /// <summary>
        /// Closes the link; the first loss of a working link raises OnDisconnect with the address.
        /// </summary>
        protected void Lost()
        {
            var wasConnectable = _connectable;
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                logger.Debug($"Closing {_address}", ex);
            }
            if (wasConnectable)
                OnDisconnect?.Invoke(this, _address);
        }
    }
}
