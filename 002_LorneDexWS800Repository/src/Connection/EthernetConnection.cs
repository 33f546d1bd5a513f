using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.SystemStatus;
using LorneDex.WS800.Repository.Command.Builder;
using LorneDex.WS800.Repository.Command.Extension;
using log4net;

namespace LorneDex.WS800.Repository.Connection
{
    /// <summary>
    /// A receiver on the network: the same FD..FE frames as on the serial port, over one TCP
    /// connection to TcpPort at the receiver's IPv4 address.
    /// </summary>
    public class EthernetConnection : AbstractConnection
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        // How long Receive waits for the first byte before it returns null.
        private const int RECEIVE_WAIT_MICROSECONDS = 10000;

        /// <summary>
        /// The receivers' TCP port.
        /// </summary>
        public static int TcpPort { get; set; } = 10001;

        /// <summary>
        /// Where SearchReceiverLAN sends its UDP probe: the local broadcast address by default.
        /// </summary>
        public static string DiscoveryAddress { get; set; } = "255.255.255.255";

        /// <summary>
        /// The UDP port that receivers answer the probe on.
        /// </summary>
        public static int DiscoveryPort { get; set; } = 10001;

        private readonly string _address;
        private readonly object _lock = new object();
        private TcpClient _client;
        private NetworkStream _stream;
        private volatile bool _connectable;

        public override event EventHandler<string> OnDisconnect;

        public EthernetConnection(string ip, ReceiverMode mode, bool isTX = false)
        {
            _address = ip;
            Mode = mode;
            IsTX = isTX;
        }

        /// <summary>
        /// Connects if not connected yet. On failure a breakable call throws the SocketException,
        /// otherwise it returns false.
        /// </summary>
        public override bool Open(bool breakable = false)
        {
            lock (_lock)
            {
                if (_stream != null)
                    return true;
                var client = new TcpClient();
                try
                {
                    client.Connect(_address, TcpPort);
                    _client = client;
                    _stream = client.GetStream();
                    _connectable = true;
                    logger.Info($"Connected to {_address}:{TcpPort}");
                    return true;
                }
                catch (SocketException ex)
                {
                    logger.Error($"Cannot connect to {_address}:{TcpPort}", ex);
                    client.Close();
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
                _stream = null;
                _client?.Close();
                _client = null;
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

        /// <summary>
        /// Returns the bytes that have arrived, or null when none arrive within a few milliseconds
        /// or the link is down. A link the receiver has closed is reported through OnDisconnect.
        /// </summary>
        public override byte[] Receive()
        {
            var client = _client;
            var stream = _stream;
            if (client == null || stream == null)
                return null;
            try
            {
                if (!client.Client.Poll(RECEIVE_WAIT_MICROSECONDS, SelectMode.SelectRead))
                    return null;
                var count = client.Available;
                var buffer = new byte[Math.Max(count, 1)];
                // Readable with nothing to read means the receiver closed the connection.
                var read = count == 0 ? 0 : stream.Read(buffer, 0, count);
                if (read == 0)
                {
                    logger.Error($"Connection closed by {_address}");
                    Lost();
                    return null;
                }
                if (read < buffer.Length)
                    Array.Resize(ref buffer, read);
                return buffer;
            }
            catch (Exception ex) when (ex is IOException || ex is SocketException || ex is ObjectDisposedException)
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
        /// Connects when needed and writes the whole buffer. On failure the link is closed and
        /// OnDisconnect raised; a breakable call then throws a SocketException, otherwise it
        /// returns false.
        /// </summary>
        public override bool Write(byte[] buffer, bool breakable = false)
        {
            if (!Open(breakable))
                return false;
            try
            {
                (_stream ?? throw new ObjectDisposedException(_address)).Write(buffer, 0, buffer.Length);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is SocketException || ex is ObjectDisposedException)
            {
                logger.Error($"Cannot write to {_address}", ex);
                Lost();
                if (breakable)
                    throw ex as SocketException ?? ex.InnerException as SocketException ??
                          new SocketException((int)SocketError.NotConnected);
                return false;
            }
        }

        /// <summary>
        /// Closes the link; the first loss of a working link raises OnDisconnect with the address.
        /// </summary>
        private void Lost()
        {
            var wasConnectable = _connectable;
            Close();
            if (wasConnectable)
                OnDisconnect?.Invoke(this, _address);
        }

        /// <summary>
        /// Sends a GetInit and a GetRcvrName probe by UDP to DiscoveryAddress:DiscoveryPort and
        /// collects the FD..FE replies until the timeout passes or cts is cancelled. Each address
        /// that answered both gives one receiver: serial and mode from GetInit, name from
        /// GetRcvrName.
        /// </summary>
        public static async Task<List<Receiver>> SearchReceiverLAN(TimeSpan timeout, CancellationTokenSource cts)
        {
            var receivers = new Dictionary<string, Receiver>();
            var names = new Dictionary<string, string>();
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Any, 0)))
            using (var window = CancellationTokenSource.CreateLinkedTokenSource(cts.Token))
            {
                udp.EnableBroadcast = true;
                window.CancelAfter(timeout);
                var target = new IPEndPoint(IPAddress.Parse(DiscoveryAddress), DiscoveryPort);
                foreach (var id in new ICommandType[] { CommandType.GetInit, CommandType.GetRcvrName })
                {
                    var probe = new Model.Command.Command { Id = id }.Build();
                    logger.Info($"Search receivers: {id} to {target}");
                    await udp.SendAsync(probe, probe.Length, target);
                }

                while (!window.IsCancellationRequested)
                {
                    UdpReceiveResult reply;
                    try
                    {
                        reply = await udp.ReceiveAsync(window.Token);
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }
                    catch (SocketException ex)
                    {
                        // e.g. an ICMP port unreachable for the probe: nobody there
                        logger.Debug("Search receivers", ex);
                        continue;
                    }

                    var address = reply.RemoteEndPoint.Address.ToString();
                    foreach (var frame in SplitFrames(reply.Buffer))
                    {
                        try
                        {
                            var command = GenericCommandBuilder.Parse(frame, ReceiverMode.Undefined);
                            if (command.Id.GetValue() == CommandType.GetInit.GetValue())
                                receivers[address] = (Receiver)command.ToModel();
                            else if (command.Id.GetValue() == CommandType.GetRcvrName.GetValue())
                                names[address] = (string)command.ToModel();
                        }
                        catch (Exception ex)
                        {
                            logger.Error($"Bad reply from {address}", ex);
                        }
                    }
                }
            }

            var found = new List<Receiver>();
            foreach (var pair in receivers)
            {
                if (!names.TryGetValue(pair.Key, out var name))
                    continue;
                pair.Value.Name = name;
                pair.Value.Address = pair.Key;
                pair.Value.ConType = ConnectionType.Ethernet;
                logger.Info($"Found receiver {name} at {pair.Key}");
                found.Add(pair.Value);
            }
            return found;
        }

        /// <summary>
        /// Cuts a datagram into frames the way BackgroundReadThread does: from an FD byte until
        /// byte 4 + 6 bytes are there and the last is FE.
        /// </summary>
        private static List<byte[]> SplitFrames(byte[] data)
        {
            var frames = new List<byte[]>();
            var cache = new List<byte>();
            foreach (var c in data)
            {
                if (cache.Count == 0)
                {
                    if (c == 0xFD)
                        cache.Add(c);
                    continue;
                }
                cache.Add(c);
                if (cache.Count > 5 && c == 0xFE && cache.Count == cache[4] + 6)
                {
                    frames.Add(cache.ToArray());
                    cache.Clear();
                }
            }
            return frames;
        }
    }
}
