/*
 * Runs three background loops that share the ConnectionManager connections. BackgroundReadThread's
 * parse worker pulls raw bytes from the connection at ConnectionAddress and cuts them into frames
 * that start with 0xFD, end with 0xFE and are byte[4] + 6 bytes long. Its update loop parses one
 * frame every 50 ms and reports it either to Filter or to ProgressReporter. BackgroundWriteThread
 * sends one queued command every 50 ms and increments Counter, which the update loop decrements
 * for each unfiltered frame. CommandExecutor instead writes a command and reads the connection
 * itself until a reply with the matching command id arrives, the timeout passes or the caller
 * cancels.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.Connection;
using LorneDex.WS800.Model.SystemStatus;
using LorneDex.WS800.Model.Threading;
using LorneDex.WS800.Repository.Command.Builder;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Connection;
using log4net;

namespace LorneDex.WS800.Repository.Threading
{
    using Command = LorneDex.WS800.Model.Command.Command;

    /// <summary>
    /// Both loops started by Start share one CancellationTokenSource and talk only through
    /// _outputQueue. The parse loop fills it and the update loop empties it.
    /// </summary>
    public class BackgroundReadThread
    {
        /// <summary>
        /// When true, the parse loop keeps calling Receive even while the connection reports it is
        /// not connectable.
        /// </summary>
        public bool Reconnecting { get; set; }

        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public static BackgroundReadThread Instance { get; } = new BackgroundReadThread();
        public IProgress<ThreadingData> ProgressReporter { get; set; }
        public ThreadingFilter Filter { get; set; }
        public String ConnectionAddress { get; set; } = string.Empty;
        /// <summary>
        /// A null or cancelled source means not running. Start replaces it, so each Start/Stop
        /// cycle gets a fresh token.
        /// </summary>
        private volatile CancellationTokenSource _cts;
        /// <summary>
        /// Holds complete frames from the parse loop until the update loop parses them. It is
        /// concurrent because the two loops run on separate tasks.
        /// </summary>
        private readonly ConcurrentQueue<byte[]> _outputQueue;

        public BackgroundReadThread()
        {
            _outputQueue = new ConcurrentQueue<byte[]>();
            logger.Debug("BackgroundReadThread initiated");
        }

        /// <summary>
        /// A second call while running does nothing. After Stop, a new token source is made and
        /// both loops start again.
        /// </summary>
        public void Start()
        {
            if (IsRunning)
                return;

            _cts = new CancellationTokenSource();
            Task.Factory.StartNew(ParseThreadWorker);
            Task.Factory.StartNew(UpdateThread);
        }

        /// <summary>
        /// Only cancels the token. Frames already waiting in _outputQueue stay there for the next
        /// Start.
        /// </summary>
        public void Stop()
        {
            _cts?.Cancel();
        }

        /// <summary>
        /// This method is async void, so StartNew's task finishes at the first await. Failures only
        /// reach the catch block, which logs them, and the loop then ends for good.
        /// </summary>
        public async void ParseThreadWorker()
        {
            logger.Info("ParseThreadWorker starting");

            try
            {
                var cache = new List<byte>();
                var token = _cts.Token;

                while (!token.IsCancellationRequested)
                {
                    // The connection is looked up again on every pass, so changing
                    // ConnectionAddress or replacing the connection takes effect without a
                    // restart.
                    var connection = ConnectionManager.Instance.Get(ConnectionAddress);
                    if (connection == null)
                    {
                        await Task.Delay(TimeSpan.FromMilliseconds(100));
                        continue;
                    }

                    // Waits 100 ms while the link is down, unless Reconnecting asks for reads to
                    // continue anyway.
                    if (!connection.Connectable() && !Reconnecting)
                    {
                        await Task.Delay(TimeSpan.FromMilliseconds(100));
                        continue;
                    }

                    // The cache lives outside this loop, so a frame split across several reads is
                    // rebuilt in order.
                    var buffer = connection.Receive();

                    if (buffer == null || buffer.Length == 0)
                    {
                        await Task.Delay(TimeSpan.FromMilliseconds(100));
                        continue;
                    }

                    // Bytes before a 0xFD are dropped; once a frame has begun, every byte is kept
                    // until the frame closes.
                    foreach (var c in buffer)
                    {
                        if (cache.Any())
                        {
                            cache.Add(c);

                            // A 0xFE only closes the frame when the count matches byte 4 + 6. For
                            // FD 00 00 01 00 FE, byte 4 is 0, so the frame closes at 6 bytes. A
                            // 0xFE inside the payload does not end it early.
                            if (cache.Count > 5 && c.Equals(0xFE) && cache.Count == (cache[4] + 6))
                            {
                                _outputQueue.Enqueue(cache.ToArray());
                                cache.Clear();
                            }
                            else if (cache.Count > 500)
                            {
                                // A frame whose length never matches, for example after a lost
                                // byte, would otherwise grow without limit. It is discarded once
                                // it passes 500 bytes.
                                logger.Fatal("Cache exceed, clear...");
                                cache.Clear();
                            }
                        }
                        else
                        {
                            // Only a start byte can open a new frame.
                            if (c.Equals(0xFD))
                                cache.Add(c);
                        }
                    }
                }
                if (_cts.Token.IsCancellationRequested)
                    logger.Info("ParseThreadWorker cancelled");

                logger.Info("ParseThreadWorker exiting");
            }
            catch (Exception ex)
            {
                logger.Error("ParseThreadWorker dead", ex);
            }
        }
        /// <summary>
        /// Takes at most one frame every 50 ms, parses it with the connection's Mode and IsTX, and
        /// routes it. This is also async void, so the outer catch is where any failure ends the
        /// loop.
        /// </summary>
        private async void UpdateThread()
        {
            try
            {
                logger.Info("UpdateThread starting");
                var token = _cts.Token;

                while (!token.IsCancellationRequested)
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(50));
                    var con = ConnectionManager.Instance.Get(ConnectionAddress);
                    if (con == null) continue;
                    // Mode and IsTX are read from AbstractConnection, so the registered connection
                    // must be of that type.
                    var connection = con as AbstractConnection;
                    if (_outputQueue.IsEmpty)
                        continue;

                    if (!_outputQueue.TryDequeue(out var buffer) || buffer == null || buffer.Length == 0)
                        continue;

                    // The frame is parsed before it is routed, so Filter.Condition and both
                    // reporters receive the parsed Command rather than raw bytes.
                    var command = GenericCommandBuilder.Parse(buffer, connection.Mode, connection.IsTX);

                    try
                    {
                        // A frame that matches the filter goes only to Filter.Reporter and does
                        // not change the write Counter.
                        if (Filter != null && Filter.Condition(command))
                        {
                            logger.Info($"Got a command {command.Id} from {ConnectionAddress} - Bytes = ({WriteBytes(command.Body)})");

                            Filter.Reporter.Report(new ThreadingData
                            {
                                Command = command,
                                ConAddress = ConnectionAddress
                            });
                            continue;
                        }
                        // Every unfiltered frame counts as one answer to a write, so Counter goes
                        // down here and up in WriteWorker.
                        BackgroundWriteThread.Instance.Counter--;
                        ProgressReporter?.Report(new ThreadingData
                        {
                            Command = command,
                            ConAddress = ConnectionAddress
                        });
                    }
                    catch (NullReferenceException ex)
                    {
                        logger.Error("Cannot report progress", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("UNEXPECTED EXCEPTION!!", ex);
            }
            if (_cts.Token.IsCancellationRequested)
                logger.Info("UpdateThread cancelled");
            logger.Info("UpdateThread exiting");
        }

        /// <summary>
        /// Start relies on this to avoid launching a second pair of loops.
        /// </summary>
        public bool IsRunning => _cts != null && !_cts.IsCancellationRequested;

        /// <summary>
        /// Formats bytes as uppercase hex without zero padding: {1, 0x0A} gives "0x1 0xA".
        /// </summary>
        private static string WriteBytes(byte[] body)
        {
            var data = string.Empty;
            for (var i = 0; i < body.Length; i++)
            {
                data += $"0x{(int)body[i]:X} ";
            }

            return data.Trim();
        }
    }

    /// <summary>
    /// A single worker drains a queue of ThreadingData. Each entry names its own connection, so one
    /// queue can feed several connections.
    /// </summary>
    public class BackgroundWriteThread
    {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public static BackgroundWriteThread Instance { get; } = new BackgroundWriteThread();
        public int QueueCount => _writeQueue.Count;
        public IProgress<ThreadingData> ProgressReporter { get; set; }
        /// <summary>
        /// Raised for each command written and lowered by BackgroundReadThread for each unfiltered
        /// frame received, so it tracks outstanding replies. Stop resets it to 0.
        /// </summary>
        public int Counter { get; internal set; }

        private volatile CancellationTokenSource _cts;
        private ConcurrentQueue<ThreadingData> _writeQueue;

        public BackgroundWriteThread()
        {
            _writeQueue = new ConcurrentQueue<ThreadingData>();
            logger.Info("BackgroundWriteThread initiated");
        }

        /// <summary>
        /// Same rule as BackgroundReadThread.Start: a running worker is left alone, and otherwise a
        /// new token source is made.
        /// </summary>
        public void Start()
        {
            if (_cts != null)
            {
                if (!_cts.Token.IsCancellationRequested)
                {
                    return;
                }
            }

            _cts = new CancellationTokenSource();
            // The token given to StartNew only stops the task from starting if it is already
            // cancelled; the loop itself checks the token.
            Task.Factory.StartNew(WriteWorker, _cts.Token);
        }

        /// <summary>
        /// Replacing the queue drops every command not yet sent. The worker reads the field on each
        /// pass, so after a restart it uses the new queue.
        /// </summary>
        public void Stop()
        {
            _cts?.Cancel();
            Counter = 0;
            _writeQueue = new ConcurrentQueue<ThreadingData>();
        }

        /// <summary>
        /// Sends at most one command every 50 ms, about 20 per second. Commands addressed to an
        /// unknown connection are logged and dropped, not requeued.
        /// </summary>
        private async void WriteWorker()
        {
            logger.Info("BackgroundWriteThread starting");
            var token = _cts.Token;

            try
            {
                while (!token.IsCancellationRequested)
                {
                    // The delay comes before the dequeue, so even a single queued command waits 50
                    // ms.
                    await Task.Delay(TimeSpan.FromMilliseconds(50));
                    _writeQueue.TryDequeue(out var threadingData);

                    if (threadingData == null)
                        continue;

                    var connection = ConnectionManager.Instance.Get(threadingData.ConAddress);
                    if (connection == null)
                    {
                        logger.Error("Connection: '" + threadingData.ConAddress + "' does not exist");
                        continue;
                    }

                    // The device ID is stamped on just before Build, so the ID current at send
                    // time is used, not the one at queue time.
                    threadingData.Command.Device = RenlatoSynchronizeThread.Instance.CurrentReceiverDeviceID;

                    if (threadingData.Command.Body.Length > 0)
                    {
                        logger.Info($"Write {threadingData.Command.Id} to {threadingData.ConAddress}. bytes = ({WriteBytes(threadingData.Command.Body)})");
                    }

                    // Counter goes up before Write, so a write that throws still counts as
                    // outstanding.
                    Counter++;
                    // Send command to receiver
                    connection.Write(threadingData.Command.Build(), false);
                }
            }
            catch (Exception ex)
            {
                logger.Error("UNEXPECTED EXCEPTION!!", ex);
            }
            if (token.IsCancellationRequested)
                logger.Debug("BackgroundWriteThread cancelled");
            logger.Info("BackgroundWriteThread exiting");
        }

        /// <summary>
        /// Entries run in FIFO order; nothing checks for duplicates.
        /// </summary>
        public void Queue(ThreadingData writeData)
        {
            _writeQueue.Enqueue(writeData);
        }

        public void Queue(string connectionAddress, Command commandData)
        {
            Queue(new ThreadingData()
            {
                ConAddress = connectionAddress,
                Command = commandData
            });
        }

        /// <summary>
        /// Blocks the caller with a busy loop until the queue is empty or two seconds have passed.
        /// It does not stop the worker, and commands left after the time limit are still sent
        /// later.
        /// </summary>
        public void SendAll()
        {
            var timeStart = DateTime.Now;
            logger.Info("Start all command to be sent");
            if (_writeQueue == null) return;
            // An empty queue only means every command has been dequeued; the last one may still be
            // inside Write.
            do { } while (_writeQueue.Count > 0 && DateTime.Now - timeStart < TimeSpan.FromSeconds(2));
            logger.Info("All command is sent or 2 seconds go by");
        }



        private static string WriteBytes(byte[] body)
        {
            var data = string.Empty;
            for (var i = 0; i < body.Length; i++)
            {
                data += $"0x{(int)body[i]:X} ";
            }

            return data.Trim();
        }
    }

    public static class CommandExecutor
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Writes the command, then on a pool thread reads and scans the connection until a valid
        /// frame whose byte 3 equals matchedCmd's id appears. The result is Succeed with the parsed
        /// command, Timedout, Cancelled, or Error with the cause in AdditionalInformation. If cts
        /// is already cancelled when Task.Run starts, the exception from the await is caught and
        /// the result is Error.
        /// </summary>
        public static async Task<CommandPacket> Execute(this Command command, string connectionAddress, ConnectionType connectionType,
            TimeSpan timeout, CancellationTokenSource cts, Command matchedCmd = null)
        {
            var result = new CommandPacket();
            try
            {
                // Without matchedCmd, the reply must carry the same id as the command sent.
                matchedCmd = matchedCmd ?? command;

                // The mode chooses how the reply is parsed; buffer validation always uses
                // Undefined.
                var mode = FindReceiverMode(command);

                var connection = CreateConnection(connectionAddress, connectionType, mode);

                // Six is added to the body length because a frame carries 6 bytes besides the body
                // (see the byte[4] + 6 rule).
                logger.Info($"Execute command {command.Id} to {connectionAddress}: {command.Body.Length + 6} bytes");

                await Task.Run(() =>
                {
                    // The timeout is measured from the start of the pool task, so it covers the
                    // write and every read.
                    var cancel = new CancellationTokenSource(timeout);
                    try
                    {
                        if (!connection.Write(command.Build(), true))
                        {
                            result.PacketStatus = PacketStatus.Error;
                            result.AdditionalInformation = "Cannot Write";
                            return;
                        }
                    }
                    catch (SocketException ex)
                    {
                        // On a socket failure, the connection is removed from the manager and a
                        // new one is registered for the next call. This call still ends with
                        // Error.
                        logger.Fatal(ex.Message, ex);
                        ConnectionManager.Instance.Remove(connectionAddress);
                        connection = CreateConnection(connectionAddress, connectionType, mode);
                        result.PacketStatus = PacketStatus.Error;
                        result.AdditionalInformation = ex;
                        return;
                    }

                    // The loop has no delay; how fast it runs depends on how long Receive takes.
                    var buffer = new List<byte>();
                    while (true)
                    {
                        // The caller's cancellation is checked before the timeout, so when both
                        // have fired the result is Cancelled.
                        if (cts.Token.IsCancellationRequested)
                        {
                            result.PacketStatus = PacketStatus.Cancelled;
                            break;
                        }

                        if (cancel.Token.IsCancellationRequested)
                        {
                            result.PacketStatus = PacketStatus.Timedout;
                            break;
                        }

                        // Validation runs before Receive, so bytes already buffered are checked
                        // first.
                        if (GenericCommandBuilder.Validate(buffer, ReceiverMode.Undefined, false) &&
                            matchedCmd.Id.GetValue() == buffer[3])
                        {
                            result.Command = GenericCommandBuilder.Parse(buffer.ToArray(), mode, false);
                            result.PacketStatus = PacketStatus.Succeed;
                            break;
                        }
                        // Bytes in front of a start byte go one at a time and a whole frame that is
                        // not the reply goes at once, so the next frame begins the buffer.
                        if (buffer.Count > 0 && buffer[0] != 0xFD)
                            buffer.RemoveAt(0);
                        else if (buffer.Count > 5 && buffer.Count >= buffer[4] + 6)
                            buffer.RemoveRange(0, buffer[4] + 6);

                        // A null read adds nothing, and the loop goes round again until the
                        // timeout or cancellation ends it.
                        var receiveBuffer = connection.Receive();
                        if (receiveBuffer != null)
                            buffer.AddRange(receiveBuffer);
                    }
                }, cts.Token);
            }
            catch (Exception ex)
            {
                result.PacketStatus = PacketStatus.Error;
                result.AdditionalInformation = ex;
            }
            return result;
        }

        /// <summary>
        /// Same write-and-scan steps as Execute, but they run on the calling thread, which is
        /// blocked until a reply, the timeout or cancellation.
        /// </summary>
        public static CommandPacket ExecuteSync(this Command command, string connectionAddress, ConnectionType connectionType,
           TimeSpan timeout, CancellationTokenSource cts, Command matchedCmd = null)
        {
            var result = new CommandPacket();
            try
            {
                matchedCmd = matchedCmd ?? command;

                var mode = FindReceiverMode(command);

                var connection = CreateConnection(connectionAddress, connectionType, mode);

                logger.Info($"ExecuteSync command {command.Id} to {connectionAddress}: {command.Body.Length + 6} bytes");

                // The timeout starts before the write here, so a slow write uses up part of it.
                var internalCancel = new CancellationTokenSource(timeout);
                try
                {
                    if (!connection.Write(command.Build(), true))
                    {
                        result.PacketStatus = PacketStatus.Error;
                        result.AdditionalInformation = "Cannot Write";
                        return result;
                    }
                }
                catch (SocketException ex)
                {
                    logger.Fatal(ex.Message, ex);
                    ConnectionManager.Instance.Remove(connectionAddress);
                    connection = CreateConnection(connectionAddress, connectionType, mode);
                    result.PacketStatus = PacketStatus.Error;
                    result.AdditionalInformation = ex;
                    return result;
                }

                // The buffer is local, so bytes received but not used by this call are lost once
                // it returns.
                var buffer = new List<byte>();
                while (true)
                {
                    if (cts.Token.IsCancellationRequested)
                    {
                        result.PacketStatus = PacketStatus.Cancelled;
                        break;
                    }
                    if (internalCancel.Token.IsCancellationRequested)
                    {
                        result.PacketStatus = PacketStatus.Timedout;
                        break;
                    }

                    if (GenericCommandBuilder.Validate(buffer, ReceiverMode.Undefined, false) &&
                        matchedCmd.Id.GetValue() == buffer[3])
                    {
                        result.Command = GenericCommandBuilder.Parse(buffer.ToArray(), mode, false);
                        result.PacketStatus = PacketStatus.Succeed;
                        return result;
                    }
                    if (buffer.Count > 0 && buffer[0] != 0xFD)
                        buffer.RemoveAt(0);
                    else if (buffer.Count > 5 && buffer.Count >= buffer[4] + 6)
                        buffer.RemoveRange(0, buffer[4] + 6);

                    // A reply that arrives in pieces is joined here and checked again on the next
                    // pass.
                    var receiveBuffer = connection.Receive();
                    if (receiveBuffer != null)
                        buffer.AddRange(receiveBuffer);
                }
            }
            catch (Exception ex)
            {
                result.PacketStatus = PacketStatus.Error;
                result.AdditionalInformation = ex;
            }
            return result;
        }

        /// <summary>
        /// Goes through ConnectionManager.CreateConnection for the address, type and mode, always
        /// with false as the last argument.
        /// </summary>
        private static IConnection CreateConnection(string connectionAddress, ConnectionType connectionType, ReceiverMode mode)
        {
            return ConnectionManager.Instance.CreateConnection(
                connectionAddress,
                connectionType,
                mode,
                false);
        }

        /// <summary>
        /// Only Renlato command IDs select Renlato mode. Every other ID parses in Undefined mode.
        /// </summary>
        private static ReceiverMode FindReceiverMode(Command command)
        {
            return command.Id is RenlatoCommandType ? ReceiverMode.Renlato : ReceiverMode.Undefined;
        }
    }

    /// <summary>
    /// Outcome of one CommandExecutor call. The Is* flags are all derived from PacketStatus, so
    /// exactly one of them is true.
    /// </summary>
    public class CommandPacket
    {
        public Command Command { get; set; }
        public PacketStatus PacketStatus { get; set; }
        public bool IsTimeout => PacketStatus == PacketStatus.Timedout;
        public bool IsCancelled => PacketStatus == PacketStatus.Cancelled;
        public bool IsSucceed => PacketStatus == PacketStatus.Succeed;
        public bool IsUnknown => PacketStatus == PacketStatus.Unknown;
        public bool IsError => PacketStatus == PacketStatus.Error;
        /// <summary>
        /// Holds "Cannot Write" or the caught exception on Error, and stays null otherwise.
        /// </summary>
        public object AdditionalInformation { get; set; }
    }
}
