// Stand-in for a LorneDex receiver's links: its Ethernet port (TCP on 127.0.0.1), its answer to LAN discovery (UDP) and its USB/COM port (a pty).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ReceiverStandIn
{
    public enum Family
    {
        WS840,
        WS880,
        Dialog20,
        Dialog10
    }

    /// <summary>
    /// Plays one receiver on three links at once, all answered by the same Device: TCP on
    /// 127.0.0.1:Port, UDP discovery probes on 127.0.0.1:Port, and the pty at SerialPath. Each
    /// complete request frame gets exactly one reply frame. Stop closes every link (the program sees
    /// the receiver go away); Start brings them back with the same state.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        /// <summary>
        /// The default of EthernetConnection.TcpPort and EthernetConnection.DiscoveryPort.
        /// </summary>
        public const int DefaultPort = 10001;

        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private TcpListener _listener;
        private UdpClient _udp;
        private PseudoTerminal _pty;
        private volatile bool _running;

        public StandIn(Family family)
        {
            Device = family == Family.WS840 || family == Family.WS880
                ? new Ws800Device(family == Family.WS880 ? 8 : 4)
                : new DialogDevice(family == Family.Dialog20);
        }

        public Device Device { get; }

        public int Port { get; private set; }

        /// <summary>
        /// The pty slave path to open as the serial port, or null without a serial link.
        /// </summary>
        public string SerialPath => _pty?.PortName;

        /// <summary>
        /// Called with each request and reply, when set.
        /// </summary>
        public Action<string> Log { get; set; }

        public string Description => $"{Device.Description} on TCP 127.0.0.1:{Port}, UDP discovery 127.0.0.1:{Port}"
                                     + (SerialPath == null ? "" : $", serial {SerialPath}");

        /// <summary>
        /// Port 0 takes a free port (tests); serial false leaves the pty out.
        /// </summary>
        public StandIn Start(int port = DefaultPort, bool serial = true)
        {
            _running = true;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, Port));
            Run(AcceptLoop);
            Run(DiscoveryLoop);
            if (serial)
            {
                _pty = new PseudoTerminal();
                Run(SerialLoop);
            }
            return this;
        }

        public void Stop()
        {
            _running = false;
            _listener?.Stop();
            _udp?.Close();
            lock (_clients)
            {
                _clients.ForEach(c => c.Close());
                _clients.Clear();
            }
            // The serial loop polls in 100 ms steps; the pty is closed once it has left.
            Thread.Sleep(150);
            _pty?.Dispose();
            _pty = null;
        }

        public void Dispose()
        {
            if (_running)
                Stop();
        }

        private static void Run(ThreadStart loop)
        {
            new Thread(loop) { IsBackground = true }.Start();
        }

        private void AcceptLoop()
        {
            var listener = _listener;
            try
            {
                while (_running)
                {
                    var client = listener.AcceptTcpClient();
                    lock (_clients)
                        _clients.Add(client);
                    Run(() => ServeClient(client));
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
                // the listener was stopped
            }
        }

        private void ServeClient(TcpClient client)
        {
            var frames = new Framer();
            var buffer = new byte[4096];
            try
            {
                var stream = client.GetStream();
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    foreach (var frame in frames.Add(buffer, count))
                    {
                        var reply = Answer(frame, "tcp");
                        stream.Write(reply, 0, reply.Length);
                    }
            }
            catch (Exception ex) when (ex is IOException || ex is SocketException || ex is ObjectDisposedException)
            {
                // the program or Stop closed the link
            }
            finally
            {
                client.Close();
                lock (_clients)
                    _clients.Remove(client);
            }
        }

        /// <summary>
        /// A discovery probe is a datagram of request frames; each gets its reply datagram.
        /// </summary>
        private void DiscoveryLoop()
        {
            var udp = _udp;
            try
            {
                while (_running)
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    var data = udp.Receive(ref from);
                    foreach (var frame in new Framer().Add(data, data.Length))
                    {
                        var reply = Answer(frame, "udp");
                        udp.Send(reply, reply.Length, from);
                    }
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
                // Stop closed the socket
            }
        }

        private void SerialLoop()
        {
            var pty = _pty;
            var frames = new Framer();
            while (_running)
            {
                var data = pty.Read(100);
                foreach (var frame in frames.Add(data, data.Length))
                    pty.Write(Answer(frame, "serial"));
            }
        }

        private byte[] Answer(byte[] frame, string link)
        {
            var reply = Device.Answer(frame);
            Log?.Invoke($"{link}: {BitConverter.ToString(frame)} -> {BitConverter.ToString(reply)}");
            return reply;
        }
    }

    /// <summary>
    /// Cuts a byte stream into frames FD dev slot id len body FE: bytes before an FD are skipped, and
    /// a frame ends when len + 6 bytes are there and the last is FE, so an FE inside the body does not
    /// end it.
    /// </summary>
    internal sealed class Framer
    {
        private readonly List<byte> _cache = new List<byte>();

        public List<byte[]> Add(byte[] data, int count)
        {
            var frames = new List<byte[]>();
            for (var i = 0; i < count; i++)
            {
                if (_cache.Count == 0 && data[i] != 0xFD)
                    continue;
                _cache.Add(data[i]);
                if (_cache.Count > 5 && data[i] == 0xFE && _cache.Count == _cache[4] + 6)
                {
                    frames.Add(_cache.ToArray());
                    _cache.Clear();
                }
                else if (_cache.Count > 255 + 6)
                {
                    _cache.Clear();
                }
            }
            return frames;
        }
    }
}
