/*
 * Runs each receiver settings job against a receiver opened for a chosen family through the
 * DeviceJobTest helpers. The test sends the job's set commands with Queue, or with Write and
 * WaitFor, then issues the get the application reads that setting with and asserts on the model
 * ToModel parses from the reply. WS800 and Dialog receivers use different command enums and
 * different slot numbering, so most jobs get one test per family. Settings that travel inside a
 * larger body, such as the channel inside the Dialog TX parameters, are checked through that
 * body's own get.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.GPIO;
using LorneDex.WS800.Model.ModelVO;
using LorneDex.WS800.Model.Slot;
using LorneDex.WS800.Repository.Command.Extension;
using ReceiverStandIn;
using Xunit;
using Command = LorneDex.WS800.Model.Command.Command;
using Slot = LorneDex.WS800.Model.Slot.Slot;

namespace LorneDex.WS800.Tests
{
    /// <summary>
    /// One test per settings job: the set goes out as the job's view model sends it, and the
    /// receiver's answer to the get that reads it back carries the new value.
    /// </summary>
    public class DeviceJobSetTests : DeviceJobTest
    {
        /// <summary>
        /// WS800 channel edit: channel, name, gain and telemetry all go to wire slot 5 of a WS880.
        /// </summary>
        [Fact]
        public async Task EditChannel_WS800_ChannelNameGainAndTelemetry()
        {
            Open(Family.WS880);
            // Only the fields SetTelem encodes are given values here; the gain also goes out on
            // its own through SetTxGain.
            var edited = new Slot
            {
                TxPreampGain = 40, TxRfPower = TxRfPower.mw25, PowerSwitchMode = PowerSwitchMode.OnMute, LowCut = LowCut.On,
                StandbyMode = RFStandbyMode.Enabled, ButtonMode = TxButtonMode.PushToTalk, MuteMode = MuteModeEnum.Logic,
                TxLock = TxLock.On, TxGainLock = true
            };

            // The four sets are queued in the order the edit sends them, all on wire slot 5.
            Queue(Cmd(CommandType.SetChannel, 5, 9), Cmd(CommandType.SetName, 5, "VOCAL"),
                Cmd(CommandType.SetTxGain, 5, 40), Cmd(CommandType.SetTelem, 5, edited));
            // ReadStatus addressed at 4 returns slots from wire slot 4 on, as the asserts read it,
            // so index 1 is wire slot 5, whose SlotNumber is 6.
            var slot = (await Read<List<Slot>>(CommandType.ReadStatus, 4))[1];

            Assert.Equal((6, 9, 40), (slot.SlotNumber, slot.RfChannel.ChannelNumber, slot.TxPreampGain));
            Assert.Equal((TxRfPower.mw25, PowerSwitchMode.OnMute, LowCut.On, RFStandbyMode.Enabled),
                (slot.TxRfPower, slot.PowerSwitchMode, slot.LowCut, slot.StandbyMode));
            Assert.Equal((TxButtonMode.PushToTalk, MuteModeEnum.Logic, TxLock.On, true), (slot.ButtonMode, slot.MuteMode, slot.TxLock, slot.TxGainLock));
            // GetNames is also addressed at 4, so the edited name is again at index 1.
            Assert.Equal("VOCAL", (await Read<List<string>>(CommandType.GetNames, 4))[1]);
        }

        [Theory]
        [InlineData(Family.Dialog20)]
        [InlineData(Family.Dialog10)]
        public async Task EditChannel_Dialog_TxNameAndParameters(Family family)
        {
            // The Dialog edit sends no SetChannel; the channel number travels inside SetTXParams
            // with the other TX fields.
            Open(family);
            var edited = new Slot
            {
                TxPreampGain = 25, TxRfPower = TxRfPower.mw10, PowerSwitchMode = PowerSwitchMode.OnOn, LowCut = LowCut.On,
                ButtonMode = TxButtonMode.PushToMute, MuteMode = MuteModeEnum.Logic, TxLock = TxLock.On
            };
            edited.RfChannel.ChannelNumber = 7;

            Queue(Cmd(RenlatoCommandType.SetTXName, 0, "solo 1"), Cmd(RenlatoCommandType.SetTXParams, 0, edited));
            var slot = (await Read<List<Slot>>(RenlatoCommandType.ReadStatus))[0];

            Assert.Equal((7, 25), (slot.RfChannel.ChannelNumber, slot.TxPreampGain));
            Assert.Equal((TxRfPower.mw10, PowerSwitchMode.OnOn, LowCut.On), (slot.TxRfPower, slot.PowerSwitchMode, slot.LowCut));
            Assert.Equal((TxButtonMode.PushToMute, MuteModeEnum.Logic, TxLock.On), (slot.ButtonMode, slot.MuteMode, slot.TxLock));
            // The name is sent as "solo 1" and read back upper-cased.
            Assert.Equal("SOLO 1", await Read<string>(RenlatoCommandType.GetNames));
        }

        [Fact]
        public async Task VolumeAndMute_WS800_MainAndHeadphone()
        {
            Open(Family.WS880);

            // Main volume and mute go to slot 2 and the headphone mute to slot 6, so the two mute
            // arrays below differ in which index is set.
            Queue(Cmd(CommandType.SetMainVolume, 2, -12), Cmd(CommandType.SetMainMute, 2, 1), Cmd(CommandType.HpMute, 6, 1));
            // The headphone volume is written on its own, and WaitFor holds the test until its
            // reply arrives, before the status is read.
            Write(Cmd(CommandType.SetHpVolume, 2, -30));
            WaitFor(CommandType.SetHpVolume, 2);
            var slot = (await Read<List<Slot>>(CommandType.ReadStatus))[2];
            (await Ask(CommandType.ReadStatus, 4)).ToModel();

            Assert.Equal((-12, -30), (slot.MainOutput.Level, slot.Headphone.Level));
            // Receiver.MAIN_MUTE_DATA and HP_MUTE_DATA hold one entry per slot after the
            // ReadStatus above is parsed; the asserts expect index 2 and index 6 set.
            Assert.Equal(new[] { 0, 0, 1, 0, 0, 0, 0, 0 }, Receiver.MAIN_MUTE_DATA);
            Assert.Equal(new[] { 0, 0, 0, 0, 0, 0, 1, 0 }, Receiver.HP_MUTE_DATA);
        }

        [Theory]
        [InlineData(Family.Dialog20)]
        [InlineData(Family.Dialog10)]
        public async Task VolumeAndMute_Dialog_MainAndHeadphone(Family family)
        {
            // RenlatoWindowVM sends the headphone on the slot after the last: 2 on a Dialog20, 1 on a Dialog10.
            var headphone = Open(family).SlotCount;

            // The main volume and mute go to slot 0, and the headphone mute goes to the slot
            // number one past the last slot.
            Queue(Cmd(RenlatoCommandType.SetVolume, 0, -12), Cmd(RenlatoCommandType.Mute, 0, 1), Cmd(RenlatoCommandType.Mute, headphone, 1));
            Write(Cmd(RenlatoCommandType.SetVolume, headphone, -30));
            WaitFor(RenlatoCommandType.SetVolume, headphone);
            // Levels are read from GetInit and mutes from ReadStatus, each from the get that
            // carries them.
            var levels = (await Read<Receiver>(RenlatoCommandType.GetInit)).Slots[0];
            var mutes = (await Read<List<Slot>>(RenlatoCommandType.ReadStatus))[0];

            Assert.Equal((-12, -30), (levels.MainOutput.Level, levels.Headphone.Level));
            // The headphone mute sent to the extra slot shows up as slot 0's Headphone.Mute.
            Assert.Equal((1, 1), (mutes.MainOutput.Mute, mutes.Headphone.Mute));
        }

        [Theory]
        [InlineData(Family.WS840)]
        [InlineData(Family.Dialog20)]
        public void ReceiverName_IsSetAndReadBack(Family family)
        {
            Open(family);

            Command reply;
            // The Dialog set and get are written to address 0 and the get's reply is awaited; the
            // WS800 pair goes through Queue, and its returned reply is parsed.
            if (IsDialog(family))
            {
                Write(Cmd(RenlatoCommandType.SetRcvrName, 0, "HALL B"), 0);
                Write(new Command { Id = RenlatoCommandType.GetRcvrName }, 0);
                reply = WaitFor(RenlatoCommandType.GetRcvrName, 0);
            }
            else
            {
                reply = Queue(Cmd(CommandType.SetRcvrName, 0, "HALL B"), new Command { Id = CommandType.GetRcvrName });
            }

            // The name comes back padded, hence the Trim.
            Assert.Equal("HALL B", reply.ToModel().ToString().Trim());
        }

        [Theory]
        [InlineData(Family.WS840)]
        [InlineData(Family.Dialog20)]
        [InlineData(Family.Dialog10)]
        public void OledDimming_IsSetAndReadBackByGetInit(Family family)
        {
            Open(family);

            // The same SetOledTimer and Dialog GetInit ids are used for all three families, and
            // the reply parses to a Receiver.
            var init = (Receiver)Queue(Cmd(CommandType.SetOledTimer, 0, new OLEDModel { OledMode = OLEDModeEnum.BrightAtSyncing, DimAfter = 10 }),
                new Command { Id = RenlatoCommandType.GetInit }).ToModel();

            Assert.Equal((OLEDModeEnum.BrightAtSyncing, 10), (init.OLEDTimeout.OledMode, init.OLEDTimeout.DimAfter));
        }

        [Fact]
        public void PhantomPower_IsSetAndReadBackByGetInit()
        {
            Open(Family.WS840);

            var init = (Receiver)Queue(Cmd(CommandType.SetPhantom, 0, PhantomPowerModeEnum.On), new Command { Id = CommandType.GetInit }).ToModel();

            // Setting phantom power must leave the headphone jack in HeadphoneMode.
            Assert.Equal((PhantomPowerModeEnum.On, HeadphoneModeEnum.HeadphoneMode), (init.PhantomMode, init.HeadphoneJackMode));
        }

        [Fact]
        public void HeadphoneMode_IsSetAndReadBackByGetInit()
        {
            Open(Family.WS880);

            var init = (Receiver)Queue(Cmd(CommandType.HpMode, 0, HeadphoneModeEnum.BalancedMode), new Command { Id = CommandType.GetInit }).ToModel();

            // The reverse check: a balanced headphone mode must leave phantom power off.
            Assert.Equal((HeadphoneModeEnum.BalancedMode, PhantomPowerModeEnum.Off), (init.HeadphoneJackMode, init.PhantomMode));
        }

        [Fact]
        public async Task Ethernet_IsSetAndReadBack()
        {
            Open(Family.WS840);
            // The current settings are read first so the MAC address and IP are sent back
            // unchanged; the IP must come back equal to the base class's Ip.
            var ethernet = await Read<EthernetModel>(CommandType.GetEnet);
            ethernet.EnableDHCP = true;
            ethernet.SubnetMask = "255.255.255.0";
            ethernet.Gateway = "127.0.0.254";

            var read = (EthernetModel)Queue(Cmd(CommandType.SetEnet, 0, ethernet), new Command { Id = CommandType.GetEnet }).ToModel();

            Assert.Equal((true, Ip, "255.255.255.0", "127.0.0.254", ethernet.MacAddress),
                (read.EnableDHCP, read.IdAddress, read.SubnetMask, read.Gateway, read.MacAddress));
        }

        [Fact]
        public async Task AntennaAttenuation_FixedThenLimiter()
        {
            Open(Family.WS840);

            // The SetAtten body is {mode, value}: {0, -5} gives a fixed -5, and {1, 0} turns the
            // limiter on, after which AnttenA reads 1.
            Queue(Cmd(CommandType.SetAtten, 0, new List<int> { 0, -5 }));
            var fixedValue = (await Read<Receiver>(CommandType.GetAtten)).AnttenA;
            Queue(Cmd(CommandType.SetAtten, 0, new List<int> { 1, 0 }));
            var limiter = (await Read<Receiver>(CommandType.GetAtten)).AnttenA;

            Assert.Equal((-5, 1), (fixedValue, limiter));
        }

        [Fact]
        public void Redundancy_WS800_SlotPairInI2SMode()
        {
            Open(Family.WS880);

            // After I2S mode is set on slots 2 and 3, only those two of the eight slots report
            // I2SMode.
            var init = (Receiver)Queue(Cmd(CommandType.SetI2Mode, 2, 3), Cmd(CommandType.SetI2Mode, 3, 4), new Command { Id = CommandType.GetInit }).ToModel();

            Assert.Equal(new[] { false, false, true, true, false, false, false, false }, init.Slots.Select(s => s.I2SMode));
        }

        [Fact]
        public void Redundancy_Dialog_IsSetAndReadBack()
        {
            Open(Family.Dialog20);

            var redundancy = (RedundancySetting)Queue(Cmd(RenlatoCommandType.SetRedundancy, 0, true), new Command { Id = RenlatoCommandType.GetRedundancy }).ToModel();

            Assert.True(redundancy.Enabled);
        }

        [Fact]
        public async Task TourModeAndAesKey_WS800_SyncedToTheTransmitter()
        {
            Open(Family.WS840);

            // The tour mode list has one flag per WS840 slot, with slot 1 on; the AES key is also
            // set on slot 1.
            Queue(Cmd(CommandType.SetTourMode, 0, new List<int> { 0, 1, 0, 0 }), Cmd(CommandType.SetAesKey, 1, "KEY-0042"));
            var tourModes = await Read<List<bool>>(CommandType.GetTourMode);
            var key = (string)(await Ask(CommandType.GetAesKey, 1)).ToModel();
            var sync = await Read<TxSyncModel>(CommandType.GetSync);

            Assert.Equal(new[] { false, true, false, false }, tourModes);
            Assert.Equal("KEY-0042", key.Trim());
            // After these sets, slot 0's tour mode reads NeedToSync and slot 1's reads SyncOK.
            Assert.Equal((SyncStatus.NeedToSync, SyncStatus.SyncOK), (sync.TxTourModeSync[0], sync.TxTourModeSync[1]));
        }

        [Fact]
        public async Task TourModeAndAesKey_Dialog_IsSetAndReadBack()
        {
            var rx = Open(Family.Dialog20);

            // The tour mode list is cut to the receiver's slot count before it is sent.
            Queue(Cmd(RenlatoCommandType.SetTourMode, 0, new List<int> { 1, 0 }.Take(rx.SlotCount).ToList()),
                Cmd(RenlatoCommandType.SetAESKey, 0, "secret7"));

            Assert.True((await Read<List<bool>>(RenlatoCommandType.GetTourMode))[0]);
            Assert.Equal("secret7", await Read<string>(RenlatoCommandType.GetAESKey));
            var sync = await Read<TxSyncModel>(RenlatoCommandType.GetSync);
            // The Dialog sync reads the other way round from the WS800 test: slot 0 SyncOK and
            // slot 1 NeedToSync.
            Assert.Equal((SyncStatus.SyncOK, SyncStatus.NeedToSync), (sync.TxTourModeSync[0], sync.TxTourModeSync[1]));
        }

        [Fact]
        public async Task BandShift_IsSetAndReadBackAsPllMode()
        {
            Open(Family.WS880);

            // 2 * 3 + 1 selects band 2 in its +1 form, the same index ChannelFrequencyTable.Init
            // takes, and GetInit reads it back as PLLMode 7.
            Queue(Cmd(CommandType.SetBand, 0, 2 * 3 + 1));

            Assert.Equal(7, (await Read<Receiver>(CommandType.GetInit)).PLLMode);
        }

        [Theory]
        [InlineData(Family.Dialog20)]
        [InlineData(Family.Dialog10)]
        public async Task ChannelModeAndAutoScan_Dialog_SentAsTxParametersOfSlot1(Family family)
        {
            Open(family);
            // The read slot is cloned so every other TX parameter goes back as the receiver
            // reported it; only the channel mode, auto scan and channel change.
            var write = (Slot)(await Read<List<Slot>>(RenlatoCommandType.ReadStatus))[0].Clone();
            write.ChannelMode = RenlatoChannelMode.Narrow;
            write.AutoScan = 1;
            write.RfChannel.ChannelNumber = 0;

            Queue(Cmd(RenlatoCommandType.SetTXParams, 0, write));
            var slot = (await Read<List<Slot>>(RenlatoCommandType.ReadStatus))[0];

            Assert.Equal((RenlatoChannelMode.Narrow, 1, 0), (slot.ChannelMode, slot.AutoScan, slot.RfChannel.ChannelNumber));
        }

        [Fact]
        public async Task Gpio_WS800_ConfigurationAndPresets()
        {
            Open(Family.WS880);
            var gpio = await Read<GPIOModel>(CommandType.ReadGpioConfig);
            gpio.Pins[0] = new GPIOType { PinConfig = PinConfigEnum.output, SlotAssignment = 3, SignalAssignment = SignalAssignmentEnum.LowBattery };

            // Pin 0 is made an output on slot 3 for low battery, then the configuration is saved
            // as preset 4.
            Queue(Cmd(CommandType.SetGpioConfig, 0, gpio), Cmd(CommandType.SaveGPIOPreset, 0, 4));
            var set = await Read<GPIOModel>(CommandType.ReadGpioConfig);
            // Pin 0 is switched to input and set, so loading preset 4 must bring the output back.
            gpio.Pins[0].PinConfig = PinConfigEnum.input;
            Queue(Cmd(CommandType.SetGpioConfig, 0, gpio));
            await Ask(CommandType.LoadGpioConfig, model: 4, retries: 2);
            var user = await Read<GPIOModel>(CommandType.ReadGpioConfig);
            // Preset 2 is a factory configuration: RS232 with every pin an output.
            await Ask(CommandType.LoadGpioConfig, model: 2, retries: 2);
            var outputs = await Read<GPIOModel>(CommandType.ReadGpioConfig);

            foreach (var pin in new[] { set.Pins[0], user.Pins[0] })
                Assert.Equal((PinConfigEnum.output, 3, SignalAssignmentEnum.LowBattery), (pin.PinConfig, pin.SlotAssignment, pin.SignalAssignment));
            Assert.True(outputs.IsRS232 && outputs.Pins.All(p => p.PinConfig == PinConfigEnum.output));
        }

        [Fact]
        public async Task Gpio_Dialog_InputAndOutputFlags()
        {
            Open(Family.Dialog20);

            Queue(Cmd(RenlatoCommandType.SetGPIOConfig, 0, new[] { true, false, false, true }));

            Assert.Equal(new[] { true, false, false, true }, (bool[])(await Ask(RenlatoCommandType.ReadGPIOConfig, retries: 10)).ToModel());
        }

        [Fact]
        public async Task Preset_WS800_SavedWithItsNameAndLoaded()
        {
            Open(Family.WS840);

            // The volume is set to -5 and saved with the name STAGE as preset 6; GetPresetNames is
            // addressed by putting 6 in Slot.
            Queue(Cmd(CommandType.SetMainVolume, 0, -5), Cmd(CommandType.SavePreset, 0, new Preset { PresetNumber = 6, Name = "STAGE" }));
            var names = (List<Preset>)Queue(new Command { Id = CommandType.GetPresetNames, Slot = 6 }).ToModel();
            // The volume is moved to -40 and preset 6 is loaded from the body byte, so -5 must
            // come back.
            Queue(Cmd(CommandType.SetMainVolume, 0, -40), new Command { Id = CommandType.LoadPreset, Body = new byte[] { 6 } });
            var slot = (await Read<List<Slot>>(CommandType.ReadStatus))[0];

            Assert.Equal((6, "STAGE"), (names[0].PresetNumber, names[0].Name.Trim()));
            Assert.Equal(-5, slot.MainOutput.Level);
        }

        [Theory]
        [InlineData(Family.Dialog20)]
        [InlineData(Family.Dialog10)]
        public async Task Preset_Dialog_SavedWithItsNameAndLoaded(Family family)
        {
            Open(family);

            // The same save and load on a Dialog receiver, with preset 1; the level is read from
            // GetInit rather than ReadStatus.
            Queue(Cmd(RenlatoCommandType.SetVolume, 0, -5), Cmd(RenlatoCommandType.SavePreset, 0, new Preset { PresetNumber = 1, Name = "CHOIR" }));
            var names = (List<Preset>)Queue(new Command { Id = RenlatoCommandType.GetPresetNames, Slot = 1 }).ToModel();
            Queue(Cmd(RenlatoCommandType.SetVolume, 0, -40), new Command { Id = RenlatoCommandType.LoadPreset, Body = new byte[] { 1 } });
            var levels = (await Read<Receiver>(RenlatoCommandType.GetInit)).Slots[0];

            Assert.Equal((1, "CHOIR"), (names[0].PresetNumber, names[0].Name.Trim()));
            Assert.Equal(-5, levels.MainOutput.Level);
        }
    }
}
