using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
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
    public class EthernetConnection : LinkConnection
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

        private TcpClient _client;
        private NetworkStream _stream;

        public EthernetConnection(string ip, ReceiverMode mode, bool isTX) : base(ip, mode, isTX)
        {
        }

        protected override bool IsOpen => _stream != null;

        /// <summary>
        /// Connects to TcpPort at the address; a client that cannot connect is closed and the
        /// SocketException thrown.
        /// </summary>
        protected override void OpenLink()
        {
            var client = new TcpClient();
            try
            {
                client.Connect(GetAddress(), TcpPort);
            }
            catch (SocketException)
            {
                client.Close();
                throw;
            }
            _client = client;
            _stream = client.GetStream();
        }

        protected override void CloseLink()
        {
            _stream = null;
            _client?.Close();
            _client = null;
        }

        /// <summary>
        /// A link the receiver has closed is lost (reported through OnDisconnect).
        /// </summary>
        protected override byte[] ReceiveArrived()
        {
            var client = _client;
            var stream = _stream;
            if (client == null || stream == null)
                return null;
            if (!client.Client.Poll(RECEIVE_WAIT_MICROSECONDS, SelectMode.SelectRead))
                return null;
            var count = client.Available;
            var buffer = new byte[Math.Max(count, 1)];
            // Readable with nothing to read means the receiver closed the connection.
            var read = count == 0 ? 0 : stream.Read(buffer, 0, count);
            if (read == 0)
            {
                logger.Error($"Connection closed by {GetAddress()}");
                Lost();
                return null;
            }
            if (read < buffer.Length)
                Array.Resize(ref buffer, read);
            return buffer;
        }

        protected override void WriteLink(byte[] buffer)
        {
            (_stream ?? throw new ObjectDisposedException(GetAddress())).Write(buffer, 0, buffer.Length);
        }

        protected override bool IsFailure(Exception ex)
        {
            return ex is IOException || ex is SocketException || ex is ObjectDisposedException;
        }

        /// <summary>
        /// A breakable Write throws a SocketException.
        /// </summary>
        protected override Exception BreakingError(Exception ex)
        {
            return ex as SocketException ?? ex.InnerException as SocketException ??
                   new SocketException((int)SocketError.NotConnected);
        }

        /// <summary>
        /// Sends a ReadStatus, a GetInit and a GetRcvrName probe by UDP to DiscoveryAddress:
        /// DiscoveryPort and collects the FD..FE replies until the timeout passes or cts is
        /// cancelled. Each address that answered GetInit and GetRcvrName gives one receiver: serial
        /// and mode from GetInit, read in the Renlato protocol after a 25-byte ReadStatus reply (a
        /// Dialog, as ConnectionVM tells an address), name from GetRcvrName with its padding, which
        /// ConnectionVM cuts.
        /// </summary>
        public static async Task<List<Receiver>> SearchReceiverLAN(TimeSpan timeout, CancellationTokenSource cts)
        {
            var receivers = new Dictionary<string, Receiver>();
            var names = new Dictionary<string, string>();
            var dialogs = new HashSet<string>();
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Any, 0)))
            using (var window = CancellationTokenSource.CreateLinkedTokenSource(cts.Token))
            {
                udp.EnableBroadcast = true;
                window.CancelAfter(timeout);
                var target = new IPEndPoint(IPAddress.Parse(DiscoveryAddress), DiscoveryPort);
                foreach (var id in new ICommandType[] { CommandType.ReadStatus, CommandType.GetInit, CommandType.GetRcvrName })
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
                            var command = GenericCommandBuilder.Parse(frame, dialogs.Contains(address) ? ReceiverMode.Renlato : ReceiverMode.Undefined);
                            if (command.Id.GetValue() == CommandType.ReadStatus.GetValue() && command.Length == 25)
                                dialogs.Add(address);
                            else if (command.Id.GetValue() == CommandType.GetInit.GetValue())
                                receivers[address] = (Receiver)command.ToModel();
                            else if (command.Id.GetValue() == CommandType.GetRcvrName.GetValue())
                                names[address] = Encoding.ASCII.GetString(command.Body);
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
