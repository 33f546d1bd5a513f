using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.GPIO;
using LorneDex.WS800.Model.ModelVO;
using LorneDex.WS800.Model.RF;
using LorneDex.WS800.Model.SystemStatus;
using LorneDex.WS800.Model.Threading;
using LorneDex.WS800.Model.Update;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Connection;
using LorneDex.WS800.Repository.Threading;
using ReceiverStandIn;
using Xunit;
using Command = LorneDex.WS800.Model.Command.Command;
using Slot = LorneDex.WS800.Model.Slot.Slot;

namespace LorneDex.WS800.Tests
{
    /// <summary>
    /// Running in parallel would share the singleton threads, the single ConnectionManager and the
    /// static Ethernet ports, so nothing runs beside this collection.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class DeviceCollection
    {
        public const string Name = "Receiver stand-in";
    }

    /// <summary>
    /// Each test plays one receiver (stubs/ReceiverStandIn) on 127.0.0.1 or a pty and drives it
    /// through the Repository calls the view models make. The test is the read thread's progress
    /// reporter, as UpdateUI is in the main windows.
    /// </summary>
    [Collection(DeviceCollection.Name)]
    public abstract class DeviceJobTest : IDisposable, IProgress<ThreadingData>
    {
        protected const string Ip = "127.0.0.1";
        /// <summary>
        /// Report fills this from the read thread and WaitFor drains it on the test thread;
        /// BlockingCollection lets the two work concurrently.
        /// </summary>
        private readonly BlockingCollection<Command> _replies = new BlockingCollection<Command>();
        /// <summary>
        /// Every command and wait in a test shares this token, so a hanging test is cancelled after
        /// 30 seconds at most.
        /// </summary>
        protected readonly CancellationTokenSource Cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        protected StandIn Rx;
        protected string Address = Ip;
        private DateTime _lastReply;

        /// <summary>
        /// Any address other than the loopback IP is treated as a serial device path.
        /// </summary>
        protected ConnectionType Type => Address == Ip ? ConnectionType.Ethernet : ConnectionType.Com;

        /// <summary>
        /// Relies on the order of Family: every member at or after Dialog20 counts as a Dialog and
        /// speaks the Renlato protocol.
        /// </summary>
        protected static bool IsDialog(Family family) => family >= Family.Dialog20;

        /// <summary>
        /// Starts the receiver and points the Ethernet settings at it; no link is opened yet.
        /// </summary>
        protected Device Start(Family family, bool serial = false)
        {
            Rx = new StandIn(family).Start(0, serial);
            EthernetConnection.TcpPort = EthernetConnection.DiscoveryPort = Rx.Port;
            EthernetConnection.DiscoveryAddress = Ip;
            Address = serial ? Rx.SerialPath : Ip;
            // This is set before any thread starts, so every reply the read thread parses reaches
            // this test's Report.
            BackgroundReadThread.Instance.ProgressReporter = this;
            return Rx.Device;
        }

        /// <summary>
        /// Also opens the link as the main windows have it (Dialogs in the Renlato protocol) and runs
        /// the read and write threads on it.
        /// </summary>
        protected Device Open(Family family, bool serial = false)
        {
            var device = Start(family, serial);
            // WS800 links are created with Undefined and Dialog links with Renlato, the same
            // family choice Decode makes in AdapterTests.
            ConnectionManager.Instance.CreateNew(Address, Type, IsDialog(family) ? ReceiverMode.Renlato : ReceiverMode.Undefined);
            // The read thread reads only the connection it is pointed at; Dispose resets this to
            // empty.
            BackgroundReadThread.Instance.ConnectionAddress = Address;
            BackgroundReadThread.Instance.Start();
            BackgroundWriteThread.Instance.Start();
            return device;
        }

        protected static Command Cmd(ICommandType id, int slot = 0, object model = null)
        {
            var command = new Command { Id = id, Slot = slot };
            // With a model, ToCommand builds the command from it; without one, only the id and
            // slot are set.
            return model == null ? command : command.ToCommand(model);
        }

        /// <summary>
        /// X(...): ThreadingUtils.ExecuteAsync, as the windows await a reply.
        /// </summary>
        protected Task<Command> Ask(ICommandType id, int slot = 0, ICommandType reply = null, object model = null, int retries = 3)
        {
            // Each attempt waits 2 seconds, up to the retry count. When reply is given, the
            // awaited frame is one with that id, as with ScanChannel answered by GetScanChannel;
            // otherwise it is one with the request's own id.
            return Cmd(id, slot, model).ExecuteAsync(Address, Type, TimeSpan.FromSeconds(2), Cts,
                reply == null ? null : new Command { Id = reply }, retries);
        }

        protected async Task<T> Read<T>(ICommandType id, int slot = 0)
        {
            // The cast must name the exact type that the command's adapter returns, or it throws
            // InvalidCastException.
            return (T)(await Ask(id, slot)).ToModel();
        }

        /// <summary>
        /// Q(...): queues on BackgroundWriteThread as the dialogs do, and returns the reply to the
        /// last command as the progress reporter gets it (a set is answered with its own frame).
        /// </summary>
        protected Command Queue(params Command[] commands)
        {
            foreach (var command in commands)
                BackgroundWriteThread.Instance.Queue(Address, command);
            // Last enumerates every WaitFor in order, so the replies are awaited one after
            // another. A reply taken while waiting for a different id or slot is dropped, so
            // replies must arrive in the order the commands were queued.
            return commands.Select(c => WaitFor(c.Id, c.Slot)).Last();
        }

        /// <summary>
        /// W(...): a direct write on the connection, bypassing the queue.
        /// </summary>
        protected void Write(Command command, int device = -1)
        {
            // A write that returns false fails the test at once.
            Assert.True(ConnectionManager.Instance.Get(Address).Write(command.Build(device), false));
        }

        protected Command WaitFor(ICommandType id, int slot, double seconds = 4)
        {
            // One deadline covers the whole wait. Each TryTake gets only the time left, clamped at
            // 0, because a negative timeout other than -1 makes TryTake throw.
            var end = DateTime.Now.AddSeconds(seconds);
            while (_replies.TryTake(out var reply, TimeSpan.FromMilliseconds(Math.Max(0, (end - DateTime.Now).TotalMilliseconds))))
                if (reply.Id.GetValue() == id.GetValue() && reply.Slot == slot)
                    return reply;
            throw new TimeoutException($"no {id} reply for slot {slot}");
        }

        public void Report(ThreadingData value)
        {
            // Stamped on every report, with or without a command; Dispose uses it to tell when the
            // read thread has gone quiet.
            _lastReply = DateTime.Now;
            // A report without a parsed command has nothing to wait for, so it is not queued.
            if (value.Command?.Id != null)
                _replies.Add(value.Command);
        }

        /// <summary>
        /// Lets the link go quiet before it is closed, so nothing of this test reaches the next:
        /// the pollers stop, the write queue empties and the read thread reports what it holds.
        /// </summary>
        public void Dispose()
        {
            // The pollers stop first, so they add no commands while the write queue drains below.
            SynchronizeThread.Instance.Stop();
            RenlatoSynchronizeThread.Instance.Stop();
            // A poller wakes once more after Stop; with no receiver it ends without queueing.
            SynchronizeThread.Instance.CurrentReceiver = RenlatoSynchronizeThread.Instance.CurrentReceiver = null;
            // Waits up to 40 × 25 ms = 1 second for queued writes to go out.
            for (var i = 0; i < 40 && BackgroundWriteThread.Instance.QueueCount > 0; i++)
                Thread.Sleep(25);
            // Then waits up to 60 × 50 ms = 3 seconds, until 200 ms pass with no report, so late
            // replies are reported here before the reporter is cleared.
            for (var i = 0; i < 60 && DateTime.Now - _lastReply < TimeSpan.FromMilliseconds(200); i++)
                Thread.Sleep(50);
            BackgroundReadThread.Instance.ProgressReporter = null;
            BackgroundReadThread.Instance.ConnectionAddress = string.Empty;
            ConnectionManager.Instance.RemoveAll();
            Rx?.Dispose();
        }
    }

    /// <summary>
    /// Finding a receiver, the main windows' startup reads, status polling, RF scan, About, a lost
    /// link and the error paths under them.
    /// </summary>
    public class DeviceJobTests : DeviceJobTest
    {
        /// <summary>
        /// The length is the whole found frame. A WS800 status body of 57 bytes (four 14-byte
        /// records and the mute byte) plus 6 framing bytes gives 63; a Dialog body of 19 bytes
        /// gives 25. Each length is checked once over Ethernet and once over serial.
        /// </summary>
        [Theory]
        [InlineData(Family.WS880, false, 63)]
        [InlineData(Family.WS840, true, 63)]
        [InlineData(Family.Dialog20, false, 25)]
        [InlineData(Family.Dialog10, true, 25)]
        public async Task FindReceiver_ReplyLengthTellsTheFamily(Family family, bool serial, int length)
        {
            Start(family, serial);

            var status = await ThreadingUtils.FindLorneDexReceiver(Address, Type, TimeSpan.FromSeconds(2), Cts, null, 2);

            Assert.Equal(length, status.Length);
            if (length == 25)
            {
                // A length of 25 only shows that a Dialog answered; the GetInit reply is what
                // tells Dialog20 (Renlato) apart from Dialog10.
                ConnectionManager.Instance.CreateNew(Address, Type, ReceiverMode.Renlato, false);
                var receiver = await Read<Receiver>(RenlatoCommandType.GetInit);
                Assert.Equal(family == Family.Dialog20 ? ReceiverMode.Renlato : ReceiverMode.Dialog10, receiver.Mode);
            }
        }

        [Theory]
        [InlineData(Family.WS880, "WS880 STAND-IN", ReceiverMode.WS880, 0x58)]
        [InlineData(Family.Dialog20, "DIALOG20 STAND-IN", ReceiverMode.Renlato, 0x32)]
        public async Task SearchReceiverLAN_FindsTheReceiver(Family family, string name, ReceiverMode mode, int serialLS)
        {
            Start(family);

            var found = Assert.Single(await EthernetConnection.SearchReceiverLAN(TimeSpan.FromSeconds(1), Cts));

            // ConnectionVM offers the name without its last two characters and opens the window of the mode
            Assert.Equal((name, Ip, mode), (found.Name.Substring(0, found.Name.Length - 2).Trim(), found.Address, found.Mode));
            Assert.Equal(serialLS, found.Serial.LS);
        }

        [Theory]
        [InlineData(Family.WS840)]
        [InlineData(Family.WS880)]
        public async Task MainWindowStartup_WS800_ReadsTheReceiver(Family family)
        {
            var rx = Open(family);

            var receiver = await Read<Receiver>(CommandType.GetInit);
            var gpio = await Read<GPIOModel>(CommandType.ReadGpioConfig);
            receiver.Name = (await Ask(CommandType.GetRcvrName)).ToModel().ToString();
            foreach (var group in new[] { 0, 4, 8, 12 })
                receiver.Presets.AddRange(await Read<List<Preset>>(CommandType.GetPresetNames, group));
            receiver.Ethernet = await Read<EthernetModel>(CommandType.GetEnet);
            var slots = new List<Slot>();
            var names = new List<string>();
            var cards = new List<ReceiverCardVO>();
            // Status, names and card records each come 4 slots per reply, so a WS840 takes one
            // round (slot 0) and a WS880 takes two (slots 0 and 4).
            for (var group = 0; group < receiver.Slots.Count; group += 4)
            {
                slots.AddRange(await Read<List<Slot>>(CommandType.ReadStatus, group));
                names.AddRange(await Read<List<string>>(CommandType.GetNames, group));
                cards.AddRange(await Read<List<ReceiverCardVO>>(CommandType.SendRxInfo, group));
            }

            Assert.Equal(rx.SlotCount, receiver.Slots.Count);
            // Expects the mode's numeric value to equal the slot count, 4 or 8.
            Assert.Equal((ReceiverMode)rx.SlotCount, receiver.Mode);
            Assert.Equal($"WS8{rx.SlotCount}0 STAND-IN", receiver.Name);
            Assert.Equal(Enumerable.Range(0, 16), receiver.Presets.Select(p => p.PresetNumber));
            Assert.Equal("DEFAULT", receiver.Presets[0].Name.Trim());
            Assert.Equal(Ip, receiver.Ethernet.IdAddress);
            Assert.Equal((25, false), (gpio.Pins.Count, gpio.IsRS232));
            Assert.Equal(Enumerable.Range(1, rx.SlotCount), slots.Select(s => s.RfChannel.ChannelNumber));
            Assert.Equal(Enumerable.Range(1, rx.SlotCount).Select(i => "SLOT " + i), names);
            Assert.Equal(rx.SlotCount, cards.Count);
        }

        [Theory]
        [InlineData(Family.Dialog20)]
        [InlineData(Family.Dialog10)]
        public async Task MainWindowStartup_Dialog_ReadsTheReceiver(Family family)
        {
            var rx = Open(family);

            var receiver = await Read<Receiver>(RenlatoCommandType.GetInit);
            receiver.Name = (await Ask(RenlatoCommandType.GetRcvrName)).ToModel().ToString();
            foreach (var group in new[] { 0, 4, 8 })
                receiver.Presets.AddRange(await Read<List<Preset>>(RenlatoCommandType.GetPresetNames, group));
            // One Dialog status reply carries every slot, so no group is given.
            var slots = await Read<List<Slot>>(RenlatoCommandType.ReadStatus);
            var name = await Read<string>(RenlatoCommandType.GetNames);
            var redundancy = await Read<RedundancySetting>(RenlatoCommandType.GetRedundancy);
            var bootloader = await Read<BootloaderVersion>(RenlatoCommandType.BootloaderVersion);
            var others = await Read<byte>(RenlatoCommandType.GetRXCount);

            Assert.Equal(rx.SlotCount, receiver.Slots.Count);
            Assert.Equal(rx.SlotCount, slots.Count);
            Assert.Equal("1.7.9", receiver.RXCards[0].FrFirmwareVersion);
            Assert.Equal((-10, -20), (receiver.Slots[0].MainOutput.Level, receiver.Slots[0].Headphone.Level));
            Assert.StartsWith(family == Family.Dialog20 ? "DIALOG20 STAND-IN" : "DIALOG10 STAND-IN", receiver.Name);
            Assert.Equal(Enumerable.Range(0, 10), receiver.Presets.Select(p => p.PresetNumber));
            Assert.Equal(rx.Slots.Take(rx.SlotCount).Select(s => s.Channel), slots.Select(s => s.RfChannel.ChannelNumber));
            Assert.Equal("LECTERN", name);
            Assert.False(redundancy.Enabled);
            Assert.Equal(("1.3", "0.0", (byte)0), (bootloader.Master, bootloader.Slave, others));
        }

        [Theory]
        [InlineData(Family.WS880)]
        [InlineData(Family.Dialog20)]
        public void StatusPolling_ReportsParsedStatusAndNames(Family family)
        {
            // Uses serial this time, so the pollers run over the pty link.
            var rx = Open(family, serial: true);
            var receiver = new Receiver { Address = Address };
            // Only the poller for the family is started. CurrentReceiver gives it the address to
            // poll, and Dispose clears it again.
            if (IsDialog(family))
            {
                RenlatoSynchronizeThread.Instance.CurrentReceiver = receiver;
                RenlatoSynchronizeThread.Instance.Start();
            }
            else
            {
                SynchronizeThread.Instance.CurrentReceiver = receiver;
                SynchronizeThread.Instance.Start();
            }

            // Because WaitFor matches on the id's value, CommandType.ReadStatus also picks up the
            // Dialog poller's status reply.
            var status = (List<Slot>)WaitFor(CommandType.ReadStatus, 0).ToModel();
            var name = IsDialog(family)
                ? (string)WaitFor(RenlatoCommandType.GetNames, 1).ToModel()
                : ((List<string>)WaitFor(CommandType.GetTxNames, 4).ToModel())[0];

            Assert.Equal(rx.Slots[0].Channel, status[0].RfChannel.ChannelNumber);
            Assert.Equal(IsDialog(family) ? "AUDIENCE" : "SLOT 5", name);
            // The windows' LOW RF alerts: a Dialog's weaker antenna under 195, a WS800's over 195.
            var rf = Math.Min(status[0].RfChannel.RfSignalA, status[0].RfChannel.RfSignalB);
            Assert.False(IsDialog(family) ? rf < 195 : rf > 195);
        }

        [Fact]
        public async Task RfScan_WS800_ScanChannelAnsweredWithGetScanChannel()
        {
            Open(Family.WS840);

            var quiet = (RFDataModel)(await Ask(CommandType.ScanChannel, 0, CommandType.GetScanChannel, 1)).ToModel();
            var loud = (RFDataModel)(await Ask(CommandType.ScanChannel, 0, CommandType.GetScanChannel, 3)).ToModel();
            // Scanning channel 1 again puts slot 0 back on channel 1, which the status read below
            // checks.
            await Ask(CommandType.ScanChannel, 0, CommandType.GetScanChannel, 1);

            Assert.Equal((1, 3), (quiet.ChannelNumber, loud.ChannelNumber));
            Assert.True(loud.AGCA <= 121 && quiet.AGCA > 121);
            // RFScanVM.OnlineScan shows the slot name where the status is not 0, Interference where it is.
            Assert.True(loud.ChannelStatus != 0 && quiet.ChannelStatus == 0);
            Assert.Equal(1, (await Read<List<Slot>>(CommandType.ReadStatus))[0].RfChannel.ChannelNumber);
        }

        [Fact]
        public async Task RfScan_Dialog_ScanChannelAnsweredWithGetRssi()
        {
            var rx = Open(Family.Dialog20);

            // Model 1 starts the sweep. The GetRSSI reply decodes to one record per scanned
            // channel, 83 in all.
            var scan = (List<RFDataModel>)(await Ask(RenlatoCommandType.ScanChannel, 0, RenlatoCommandType.GetRSSI, 1)).ToModel();

            // Wide mode: channel c (0 shown as 1) uses 2402 + 2c MHz and the same 20, 40 and 60 MHz up.
            var used = rx.Slots.Take(rx.SlotCount).SelectMany(s => new[] { 0, 20, 40, 60 }.Select(b => 2 + 2 * s.Channel + b)).ToList();
            Assert.Equal(Enumerable.Range(0, 83), scan.Select(c => c.ChannelNumber));
            // RFScanVM reads the AGC as full signal under 187 and none over 220.
            Assert.All(scan, c => Assert.True(used.Contains(c.ChannelNumber) ? c.AGCA < 187 : c.AGCA > 220));
        }

        [Fact]
        public async Task About_WS800_ReadsCardsTransmittersAndTemperature()
        {
            Open(Family.WS840);

            var cards = await Read<List<ReceiverCardVO>>(CommandType.SendRxInfo);
            // A WS840 has 4 slots. Group 0 gives hub firmware 15 and 3, read as 1.5.3; group 4
            // lies past the last slot, and its all-zero records read as 0.0.
            var transmitters = (await Read<List<TransmitterVO>>(CommandType.SendTxInfo))
                .Concat(await Read<List<TransmitterVO>>(CommandType.SendTxInfo, 4)).ToList();
            var temperature = await Read<double>(CommandType.GetTemp);

            Assert.Equal(("1.5", "2.0"), (cards[0].FrFirmwareVersion, cards[0].PCCVersion));
            Assert.Equal(Enumerable.Repeat("1.5.3", 4).Concat(Enumerable.Repeat("0.0", 4)), transmitters.Select(t => t.HubFirmwareVersion));
            Assert.Equal(77.0, temperature);
        }

        [Fact]
        public async Task About_Dialog_ReadsTemperatureAndTransmitters()
        {
            Open(Family.Dialog20);

            var temperature = await Read<double>(RenlatoCommandType.GetTemp);
            var transmitters = new[] { await Read<TransmitterVO>(RenlatoCommandType.GetTXInfo), await Read<TransmitterVO>(RenlatoCommandType.GetTXInfo, 1) };

            Assert.Equal(77.0, temperature);
            Assert.Equal(new[] { "12288-16384-09", "12289-16385-09" }, transmitters.Select(t => t.SerialNumber));
            Assert.Equal("1.5.4", transmitters[0].HubFirmwareVersion);
        }

        [Fact]
        public async Task LostConnection_OnDisconnectFiresAndReconnectBringsTheLinkBack()
        {
            Open(Family.WS880);
            await Ask(CommandType.GetRcvrName);
            var lost = new TaskCompletionSource<string>();
            // Runs when the link drops. It stops both threads so they stop using the dead
            // connection, then hands the address to the test.
            ConnectionManager.Instance.Get(Address).OnDisconnect += (s, address) =>
            {
                BackgroundWriteThread.Instance.Stop();
                BackgroundReadThread.Instance.Stop();
                lost.TrySetResult(address);
            };

            Rx.Stop();
            Assert.Equal(Ip, await lost.Task.WaitAsync(TimeSpan.FromSeconds(5)));
            var back = Task.Delay(700).ContinueWith(_ => Rx.Start(Rx.Port, false));
            var connection = await ThreadingUtils.Reconnect(Ip, Type, ReceiverMode.WS880, Cts).WaitAsync(TimeSpan.FromSeconds(10));
            await back;
            // Restarts the threads the handler stopped, now on the new link, before the final
            // read.
            BackgroundWriteThread.Instance.Start();
            BackgroundReadThread.Instance.Start();

            Assert.True(connection.Connectable());
            Assert.Equal("WS880 STAND-IN", (await Ask(CommandType.GetRcvrName)).ToModel());
        }

        [Fact]
        public async Task NoAnswer_TimesOut()
        {
            // Accepts connections but never replies, so every request times out.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            EthernetConnection.TcpPort = ((IPEndPoint)silent.LocalEndpoint).Port;
            try
            {
                // ExecuteAsync throws TimeoutException once its 2 tries of 300 ms run out; Execute
                // reports the same timeout through IsTimeout instead of throwing.
                await Assert.ThrowsAsync<TimeoutException>(() =>
                    new Command { Id = CommandType.GetInit }.ExecuteAsync(Ip, Type, TimeSpan.FromMilliseconds(300), Cts, null, 2));
                Assert.True((await new Command { Id = CommandType.GetInit }.Execute(Ip, Type, TimeSpan.FromMilliseconds(300), Cts)).IsTimeout);
            }
            finally
            {
                silent.Stop();
            }
        }

        [Fact]
        public async Task ReplyAfterAFrameOfAnotherCommand_IsTaken()
        {
            // Each request is answered with a GetPresetNames frame and then with its own frame.
            var device = new TcpListener(IPAddress.Loopback, 0);
            device.Start();
            EthernetConnection.TcpPort = ((IPEndPoint)device.LocalEndpoint).Port;
            _ = Task.Run(async () =>
            {
                // Serves a single client, replying to each read as the comment above describes,
                // with 100 ms between the foreign frame and the echo.
                using var client = await device.AcceptTcpClientAsync();
                var stream = client.GetStream();
                var request = new byte[64];
                for (int n; (n = await stream.ReadAsync(request)) > 0;)
                {
                    await stream.WriteAsync(new Command { Id = CommandType.GetPresetNames }.Build());
                    await Task.Delay(100);
                    await stream.WriteAsync(request.AsMemory(0, n));
                }
            });
            try
            {
                // The echo of the ReadStatus probe is the reply; the GetPresetNames frame that
                // arrives before it has to be passed over.
                var status = await ThreadingUtils.FindLorneDexReceiver(Ip, Type, TimeSpan.FromSeconds(1), Cts, null, 1);
                var init = await new Command { Id = CommandType.GetInit }.Execute(Ip, Type, TimeSpan.FromSeconds(1), Cts);
                var sync = await ThreadingUtils.ExecuteSync(new Command { Id = CommandType.GetInit }, Ip, Type, Cts, TimeSpan.FromSeconds(1), retryTimes: 1);

                Assert.Equal(CommandType.ReadStatus.GetValue(), status.Id.GetValue());
                Assert.True(init.IsSucceed);
                Assert.Equal(CommandType.GetInit.GetValue(), sync.Id.GetValue());
            }
            finally
            {
                device.Stop();
            }
        }

        [Fact]
        public async Task ReplyWithAnotherId_IsIgnored()
        {
            Start(Family.Dialog20);
            ConnectionManager.Instance.CreateNew(Ip, Type, ReceiverMode.Renlato);

            var mondo = await new Command { Id = RenlatoCommandType.GetMondoVersion }.Execute(Ip, Type, TimeSpan.FromSeconds(2), Cts);
            var other = await new Command { Id = RenlatoCommandType.GetRcvrName }.Execute(Ip, Type, TimeSpan.FromMilliseconds(300), Cts,
                new Command { Id = RenlatoCommandType.GetInit });

            // A plain Execute returns a result whose Command holds the parsed reply.
            Assert.Equal("1.2.3.4", mondo.Command.ToModel());
            Assert.True(other.IsTimeout);
        }
    }
}
