using System;
using System.Collections.Generic;
using System.Linq;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.GPIO;
using LorneDex.WS800.Model.ModelVO;
using LorneDex.WS800.Model.Slot;
using LorneDex.WS800.Repository.Command.Builder;
using LorneDex.WS800.Repository.Command.Extension;
using Xunit;
using SlotModel = LorneDex.WS800.Model.Slot.Slot;

namespace LorneDex.WS800.Tests
{
    /// <summary>
    /// Reply bodies built by hand from the layouts the adapters read, decoded the way the program
    /// does (Parse on the connection's family, then ToModel).
    /// </summary>
    public class AdapterTests
    {
        /// <summary>
        /// Returns object, so each test casts to the model its command decodes to; a wrong cast
        /// fails with InvalidCastException rather than an assertion.
        /// </summary>
        private static object Decode(ICommandType id, byte[] body, int slot = 0)
        {
            // The frame is start byte 0xFD, a 0 byte, the slot, the command id, the body length,
            // the body, then end byte 0xFE, so a frame is always the body plus 6 bytes; the single
            // length byte limits a body to 255 bytes.
            var frame = new List<byte> { 0xFD, 0, (byte)slot, id.GetValue(), (byte)body.Length };
            frame.AddRange(body);
            frame.Add(0xFE);
            // A WS800 link is opened with Undefined in the same way, so this matches the family
            // the program parses each id in.
            var mode = id is RenlatoCommandType ? ReceiverMode.Renlato : ReceiverMode.Undefined;
            return GenericCommandBuilder.Parse(frame.ToArray(), mode).ToModel();
        }

        // A WS800 status reply for four slots; slot 1 (the second record) carries the values.
        private static byte[] Ws800Status()
        {
            // 57 bytes are four 14-byte slot records (4 × 14 = 56) and the mute bitmap at offset
            // 56; records 0, 2 and 3 stay all zero.
            var body = new byte[57];
            var record = new byte[] { 40, 35, 24, 7, 0xCA, 0xAE, 5, 80, 88, 103, 0x62, 0x10, 0x1F, 0x55 };
            // Offset 14 is the second record, so with the group starting at slot 4 it decodes as
            // slot number 6.
            record.CopyTo(body, 14);
            // Bits 0 and 2 are set. With the group at 4 this is the headphone bitmap, read into
            // Receiver.HP_MUTE_DATA as 1, 0, 1, 0, 0, 0, 0, 0.
            body[56] = 0b00000101;
            return body;
        }

        // A WS800 GetInit reply: 8-slot compressed model 10, version 3.9, 2016-03-14.
        private static byte[] Ws800Init() => new byte[]
        {
            0, 1, 2, 3, 0x8A, 39, 0x52, 31, 14, 0, 1, 2, 1, 0, 0, 0, 1, 0, 0, 0,
            11, 0, 0, 0, 0b11, 0x0F, 6, 0x4A, 1
        };

        // A Dialog 20 status reply: per-slot bytes interleaved (slot 1 even, slot 2 odd), then options.
        private static byte[] RenlatoStatus()
        {
            var slot1 = new byte[] { 50, 95, 30, 0xE7, 24, 7, 5, 0xD7, 15 };
            var slot2 = new byte[] { 100, 40, 20, 0x08, 48, 0, 9, 0x28, 30 };
            var body = new byte[19];
            // Each source array is one slot's nine status bytes. This loop puts slot 1 on the even
            // offsets and slot 2 on the odd ones, which fills 18 bytes and leaves offset 18 for
            // the option byte.
            for (var k = 0; k < 9; k++) (body[2 * k], body[2 * k + 1]) = (slot1[k], slot2[k]);
            body[18] = 0xA3;
            return body;
        }

        // A Dialog 20 USB-C GetInit reply.
        private static byte[] RenlatoInit() => new byte[]
        {
            0, 0, 1, 2, 0, 0, 0, 9, 3, 0x19, 90, 105, 97, 0x94, 2, 6, 12, 15, 13, 7
        };

        [Fact]
        public void Ws800StatusDecodesEachFourteenByteRecordAndTheMuteBitmap()
        {
            // Slot 4 goes into the frame's slot byte, where the adapter takes the first slot of
            // the group.
            var slots = (List<SlotModel>)Decode(CommandType.ReadStatus, Ws800Status(), slot: 4);

            Assert.Equal(4, slots.Count);
            var s = slots[1];
            Assert.Equal(6, s.SlotNumber);
            Assert.Equal((7, 40, 35, 1, 0), (s.RfChannel.ChannelNumber, s.RfChannel.RfSignalA, s.RfChannel.RfSignalB, s.RfChannel.RfClipA, s.RfChannel.RfClipB));
            Assert.Equal((50, Diversity.AntenaB, TxStatus.Mute), (s.AudioLevel, s.RfChannel.Diversity, s.TxStatus));
            Assert.Equal((AesEncryption.On, PowerSwitchMode.OnOn, TxRfPower.mw50, LowCut.On, AudioPad.On),
                (s.AesEncryption, s.PowerSwitchMode, s.TxRfPower, s.LowCut, s.Pad));
            Assert.Equal((5, 80, BatteryType.Alkaline), (s.Battery.RunTimeHour, s.Battery.Level, s.Battery.BatteryType));
            Assert.Equal((-12, 3), (s.MainOutput.Level, s.Headphone.Level));
            Assert.Equal((RFStandbyMode.Enabled, 528, true), (s.StandbyMode, s.Ber, s.TxGainLock));
            Assert.Equal((TxButtonMode.PushToTalk, TransmiterType.Podium, MuteModeEnum.Logic, TxLock.On, 21),
                (s.ButtonMode, s.TxType, s.MuteMode, s.TxLock, s.TxPreampGain));
            // HP_MUTE_DATA is static on Receiver. Any status reply decoded for group 4 overwrites
            // whatever an earlier test left there.
            Assert.Equal(new[] { 1, 0, 1, 0, 0, 0, 0, 0 }, Receiver.HP_MUTE_DATA);
        }

        [Fact]
        public void Ws800InitDecodesIdentityVersionsDateAndTheLongReplyFields()
        {
            var r = (Receiver)Decode(CommandType.GetInit, Ws800Init());

            Assert.Equal((1, 2, 3), (r.Serial.MSB, r.Serial.MID, r.Serial.LS));
            Assert.Equal((ReceiverMode.WS880, 8, AudioConnectorType.Euroblock, false, true), (r.Mode, r.Slots.Count, r.AudioConnector, r.IsDante, r.Compressed));
            Assert.Equal(("DS88-E-D-C-N-M915", ChannelMode.Conference, true), (r.Model, r.ChannelCount, r.Band));
            Assert.Equal((3.9, 3.1, false), (r.ReceiverVersion, r.MUX, r.VisibleTourMode));
            Assert.Equal(new DateTime(2016, 3, 14), r.DateCode);
            Assert.Equal(258, r.TotalHours.TotalHours);
            Assert.Equal(new[] { false, false, true, true, false, false, true, true }, r.Slots.Select(x => x.I2SMode));
            Assert.Equal((1.1, PhantomPowerModeEnum.On, HeadphoneModeEnum.BalancedMode), (r.PCBVersion, r.PhantomMode, r.HeadphoneJackMode));
            Assert.Equal((15, 6, true), (r.CardsPresent, r.PLLMode, r.DanteAvalaible));
            Assert.Equal((OLEDModeEnum.BrightAtSyncing, 10), (r.OLEDTimeout.OledMode, r.OLEDTimeout.DimAfter));
        }

        [Fact]
        public void Ws800InitReadsTheChannelCountAndNameOfACompressedModelFromItsModelCode()
        {
            var body = Ws800Init();
            // Only the model byte changes: its low nibble becomes 1 instead of 10 and its high
            // nibble stays 8. The asserts expect Stage, still compressed, and the X model name.
            body[4] = 0x81;

            var r = (Receiver)Decode(CommandType.GetInit, body);

            Assert.Equal((ChannelMode.Stage, true, "DS88-X-D-C-N-M915"), (r.ChannelCount, r.Compressed, r.Model));
        }

        [Fact]
        public void RenlatoStatusSplitsTheInterleavedSlotsAndReadsOptionAndAlertBits()
        {
            // No slot is given, because one Dialog status reply covers both slots; they are
            // numbered 1 and 2.
            var slots = (List<SlotModel>)Decode(RenlatoCommandType.ReadStatus, RenlatoStatus());

            var (a, b) = (slots[0], slots[1]);
            Assert.Equal((1, 2), (a.SlotNumber, b.SlotNumber));
            Assert.Equal((50, 162, 95, 0, 100), (a.RfChannel.RfSignalA, a.RfChannel.RfSignalAX, a.RfChannel.RfSignalB, a.RfChannel.RfSignalBX, b.RfChannel.RfSignalA));
            Assert.Equal((TxStatus.On, 62, PowerSwitchMode.OnMute, TxRfPower.mw25, LowCut.On, Diversity.AntenaB),
                (a.TxStatus, a.Battery.Level, a.PowerSwitchMode, a.TxRfPower, a.LowCut, a.RfChannel.Diversity));
            Assert.Equal((50, 7, 5, TxLock.On, TransmiterType.Podium, TxButtonMode.PushToTalk, MuteModeEnum.Logic, 1),
                (a.AudioLevel, a.Ber, a.RfChannel.ChannelNumber, a.TxLock, a.TxType, a.ButtonMode, a.MuteMode, a.MainOutput.Mute));
            Assert.Equal((15, AudioPad.On, 30, AudioPad.Off), (a.TxPreampGain, a.Pad, b.TxPreampGain, b.Pad));
            Assert.Equal((TxStatus.Off, 0, PowerSwitchMode.OnOn, TxRfPower.mw1, LowCut.Off, Diversity.AntenaA),
                (b.TxStatus, b.Battery.Level, b.PowerSwitchMode, b.TxRfPower, b.LowCut, b.RfChannel.Diversity));
            Assert.Equal((100, 9, TxLock.Off, TransmiterType.Boundary, TxButtonMode.PushToMute, MuteModeEnum.Hard, 0),
                (b.AudioLevel, b.RfChannel.ChannelNumber, b.TxLock, b.TxType, b.ButtonMode, b.MuteMode, b.MainOutput.Mute));
            Assert.Equal((1, 1, 1, 0), (a.Headphone.Mute, b.Headphone.Mute, a.AutoScan, b.AutoScan));
            Assert.Equal((RFStandbyMode.Disabled, RFStandbyMode.Enabled, RenlatoChannelMode.Narrow), (a.StandbyMode, b.StandbyMode, b.ChannelMode));
        }

        [Fact]
        public void RenlatoInitDecodesModelLevelsOledAndCardVersions()
        {
            var r = (Receiver)Decode(RenlatoCommandType.GetInit, RenlatoInit());

            Assert.Equal((ReceiverMode.Renlato, 2, "Dialog 20 USBC"), (r.Mode, r.Slots.Count, r.Model));
            Assert.Equal((-10, 5, -3, -3), (r.Slots[0].MainOutput.Level, r.Slots[1].MainOutput.Level, r.Slots[0].Headphone.Level, r.Slots[1].Headphone.Level));
            Assert.Equal(("0258-0009-07", 4.1, 1.3), (r.DaySN, r.PCBVersion, r.MUX));
            Assert.Equal((OLEDModeEnum.AlwayBright, 20), (r.OLEDTimeout.OledMode, r.OLEDTimeout.DimAfter));
            Assert.Equal(new[] { "1.2.2", "1.5.6" }, r.RXCards.Select(c => c.FrFirmwareVersion));
        }

        [Fact]
        public void GpioAndEthernetRepliesDecodeTheirFields()
        {
            var gpio = (GPIOModel)Decode(CommandType.ReadGpioConfig, new byte[] { 0xAA, 0x03, 0x00, 0x00 });
            Assert.True(gpio.IsRS232);
            Assert.Equal(new[] { PinConfigEnum.output, PinConfigEnum.output, PinConfigEnum.unused }, gpio.Pins.Select(p => p.PinConfig));
            var pin = gpio.Pins[0];
            Assert.Equal((2, SignalAssignmentEnum.LowBattery, GPIOStateEnum.ASSERTED), (pin.SlotAssignment, pin.SignalAssignment, pin.GPIOState));

            // The Dialog GPIO reply decodes to one flag per byte. Of the values 0, 1 and 2, the
            // asserts expect only 1 to read as true.
            Assert.Equal(new[] { true, false, true, false }, (bool[])Decode(RenlatoCommandType.ReadGPIOConfig, new byte[] { 1, 0, 1, 2 }));

            var net = (EthernetModel)Decode(CommandType.GetEnet, new byte[] { 10, 0, 0, 20, 255, 255, 255, 0, 10, 0, 0, 1, 0x00, 0x1A, 0x2B, 0x3C, 0x4D, 0x5E, 1 });
            Assert.Equal(("10.0.0.20", "255.255.255.0", "10.0.0.1", "00-1A-2B-3C-4D-5E", true),
                (net.IdAddress, net.SubnetMask, net.Gateway, net.MacAddress, net.EnableDHCP));
        }
    }
}
