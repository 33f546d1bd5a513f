using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Connection;
using LorneDex.WS800.Model.SystemStatus;
using log4net;

namespace LorneDex.WS800.Repository.Connection
{
    /// <summary>
    /// Holds one open connection per address (a COM port name or an IPv4 address). The transport
    /// follows the address: an IPv4 address gets an EthernetConnection (TCP), anything else an
    /// RSConnection (serial). The connection type passed in by callers is not used for the choice.
    /// </summary>
    public class ConnectionManager
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public static ConnectionManager Instance { get; } = new ConnectionManager();

        private readonly Dictionary<string, IConnection> _connections = new Dictionary<string, IConnection>();
        private readonly object _lock = new object();

        private ConnectionManager()
        {
        }

        /// <summary>
        /// Returns the connection registered for the address, or null.
        /// </summary>
        public IConnection Get(string address)
        {
            if (address == null)
                return null;
            lock (_lock)
            {
                _connections.TryGetValue(address, out var connection);
                return connection;
            }
        }

        /// <summary>
        /// Registers a connection under its address. A different connection registered there before
        /// is closed, so it no longer holds the port.
        /// </summary>
        public void Add(IConnection connection)
        {
            var address = connection.GetAddress();
            IConnection old;
            lock (_lock)
            {
                _connections.TryGetValue(address, out old);
                _connections[address] = connection;
            }
            if (old != null && old != connection)
                old.Close();
        }

        public void Remove(string address)
        {
            if (address == null)
                return;
            IConnection connection;
            lock (_lock)
            {
                if (!_connections.TryGetValue(address, out connection))
                    return;
                _connections.Remove(address);
            }
            logger.Info($"Remove connection {address}");
            connection.Close();
        }

        /// <summary>
        /// Removes every connection whose address matches the condition.
        /// </summary>
        public void Remove(Func<string, bool> condition)
        {
            List<string> addresses;
            lock (_lock)
            {
                addresses = _connections.Keys.Where(condition).ToList();
            }
            foreach (var address in addresses)
                Remove(address);
        }

        public void RemoveAll()
        {
            Remove(address => true);
        }

        /// <summary>
        /// Returns the connection for the address, creating and opening it when there is none. A
        /// request in the Renlato mode switches an existing connection to it, because a port is
        /// first probed with the WS800 ReadStatus and then asked the Renlato GetInit; the mode is
        /// never switched back.
        /// </summary>
        public IConnection CreateConnection(string address, ConnectionType type, ReceiverMode mode, bool isTX = false)
        {
            var connection = Get(address);
            if (connection == null)
                return CreateNew(address, type, mode, isTX);

            if (mode == ReceiverMode.Renlato && connection is AbstractConnection abstractConnection)
                abstractConnection.Mode = mode;
            return connection;
        }

        /// <summary>
        /// Closes and replaces any connection at the address with a new one. It is opened unless
        /// starting is false; an open failure leaves it registered but not connectable, and its
        /// first Write tries to open it again.
        /// </summary>
        public IConnection CreateNew(string address, ConnectionType type, ReceiverMode mode = ReceiverMode.Undefined,
            bool isTX = false, bool starting = true)
        {
            Remove(address);
            AbstractConnection connection;
            if (IsIPAddress(address))
                connection = new EthernetConnection(address, mode, isTX);
            else
                connection = new RSConnection(address, mode, isTX);
            logger.Info($"New {connection.GetType().Name} {address} ({mode})");
            Add(connection);
            if (starting)
                connection.Open();
            return connection;
        }

        /// <summary>
        /// Only a dotted IPv4 address counts; IPAddress.TryParse alone would also take "15".
        /// </summary>
        private static bool IsIPAddress(string address)
        {
            return address.Split('.').Length == 4 && IPAddress.TryParse(address, out _);
        }
    }
}
