// Stand-in for a WS800 receiver (WS840, 4 slots, or WS880, 8 slots) answering the WS800 protocol (CommandType ids).
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LorneDex.WS800.Model.Command;

namespace ReceiverStandIn
{
    /// <summary>
    /// The WS800 reply bodies, laid out as the Repository's Command/Adapter classes read them. Slot
    /// groups start at slot 0 and 4; slot names are 12 characters, TX names 17, preset names 10.
    /// </summary>
    public sealed class Ws800Device : Device
    {
        private const int NameLength = 12;
        // GetTxNames: the transmitters' copies of the slot names, 17 characters as Dialog TX names
        private const int TxNameLength = 17;

        private readonly byte[][] _gpioPresets = new byte[5][];

        public Ws800Device(int slotCount) : base(slotCount, 16)
        {
            ReceiverName = Text(slotCount == 8 ? "WS880 STAND-IN" : "WS840 STAND-IN", 26);
            for (var i = 0; i < Slots.Length; i++)
                Slots[i].Name = Text("SLOT " + (i + 1), NameLength);
            Ethernet = new byte[] { 127, 0, 0, 1, 255, 0, 0, 0, 0, 0, 0, 0, 0x00, 0x1B, 0x4C, 0x00, 0x08, (byte)slotCount, 0 };
            // 24 pins and pin 25 unused, then 1: pins 2 and 3 are GPIO, not RS232.
            Gpio = new byte[26];
            Gpio[25] = 1;
            // GPIO presets 2 (all outputs) and 3 (all inputs) put pins 2 and 3 on RS232; 4 is the user's.
            _gpioPresets[2] = Enumerable.Range(0, 25).Select(i => (byte)(2 | i % slotCount << 2)).Append((byte)0).ToArray();
            _gpioPresets[3] = Enumerable.Range(0, 25).Select(i => (byte)(1 | i % slotCount << 2)).Append((byte)0).ToArray();
            _gpioPresets[4] = Gpio.ToArray();
            StoreFactoryPreset();

            Get(CommandType.ReadStatus, r => Status(r.Slot));
            Get(CommandType.GetInit, r => Init());
            Get(CommandType.GetRcvrName, r => ReceiverName);
            Get(CommandType.GetNames, r => Names(r.Slot, NameLength));
            Get(CommandType.GetTxNames, r => Names(r.Slot, TxNameLength));
            Get(CommandType.GetPresetNames, r => PresetNameGroup(r.Slot));
            Get(CommandType.GetEnet, r => Ethernet);
            Get(CommandType.ReadGpioConfig, r => Gpio);
            Get(CommandType.GetTourMode, r => Slots.Take(SlotCount).Select(s => Bit(s.TourMode, 0)).ToArray());
            Get(CommandType.GetAesKey, r => Slots[r.Slot & 7].AesKey);
            Get(CommandType.GetSync, r => Sync());
            Get(CommandType.GetAtten, r => new[] { (byte)AttenReading });
            Get(CommandType.GetTemp, r => new byte[] { 0, (byte)TemperatureQuarterC });
            Get(CommandType.SendRxInfo, r => RxCards(r.Slot));
            Get(CommandType.SendTxInfo, r => Transmitters(r.Slot));
            Get(CommandType.ScanChannel, r => Scan(r.Slot & 7, r[0]), CommandType.GetScanChannel);

            Set(CommandType.SetChannel, r => Slots[r.Slot & 7].Channel = r[0]);
            Set(CommandType.SetName, r => Slots[r.Slot & 7].Name = r.Body);
            Set(CommandType.SetTxGain, r => Slots[r.Slot & 7].Gain = r[0] & 0x3F);
            Set(CommandType.SetTelem, r => Telemetry(Slots[r.Slot & 7], r[0], r[1], r[2]));
            Set(CommandType.SetMainVolume, r => Slots[r.Slot & 7].MainLevel = r[0] - 100);
            Set(CommandType.SetHpVolume, r => Slots[r.Slot & 7].HeadphoneLevel = r[0] - 100);
            Set(CommandType.SetMainMute, r => Slots[r.Slot & 7].MainMute = r[0] != 0);
            Set(CommandType.HpMute, r => Slots[r.Slot & 7].HeadphoneMute = r[0] != 0);
            Set(CommandType.SetRcvrName, r => ReceiverName = r.Body);
            Set(CommandType.SavePreset, SavePreset);
            Set(CommandType.LoadPreset, LoadPreset);
            Set(CommandType.SetOledTimer, r => OledByte = r[0]);
            Set(CommandType.SetPhantom, r => Phantom = r[0]);
            Set(CommandType.HpMode, r => HeadphoneMode = r[0]);
            Set(CommandType.SetI2Mode, r => Slots[r.Slot & 7].I2SMode = r[0]);
            Set(CommandType.SetBand, r => PllMode = r[0]);
            Set(CommandType.SetEnet, r => Ethernet = r.Body);
            Set(CommandType.SetGpioConfig, r => Gpio = r.Body);
            Set(CommandType.SaveGPIOPreset, r => _gpioPresets[4] = Gpio.ToArray());
            Set(CommandType.LoadGpioConfig, r => Gpio = (_gpioPresets[System.Math.Min(4, (int)r[0])] ?? Gpio).ToArray());
            Set(CommandType.SetTourMode, r => { for (var i = 0; i < SlotCount; i++) Slots[i].TourMode = r[i] != 0; });
            Set(CommandType.SetAesKey, r => Slots[r.Slot & 7].AesKey = r.Body);
            // [limiter on, raw attenuator reading]; with the limiter on the reading is 0
            Set(CommandType.SetAtten, r => AttenReading = r[0] != 0 ? 0 : r[1]);
        }

        public override string Description => $"a WS800 receiver with {SlotCount} slots (WS8{SlotCount}0)";

        public byte[] Ethernet { get; set; }
        public byte[] Gpio { get; set; }
        public int Phantom { get; set; }
        public int HeadphoneMode { get; set; }
        public int PllMode { get; set; }
        public int AttenReading { get; set; }

        /// <summary>
        /// 4 slots of 14 bytes from the group's first slot, then the mute bits of all 8 slots: main
        /// out with the group at 0, headphones with the group at 4.
        /// </summary>
        private byte[] Status(int first)
        {
            var body = new List<byte>();
            foreach (var s in Slots.Skip(first).Take(4))
            {
                body.AddRange(new[]
                {
                    (byte)s.RfA, (byte)s.RfB, (byte)s.Audio, (byte)s.Channel,
                    // transmitter on (1) in bits 6-5
                    (byte)(1 << 5),
                    (byte)(Bit(s.Aes, 7) | s.SlotMode << 6 | s.PowerSwitch << 4 | s.RfPower << 2 | s.LowCut << 1 | Bit(s.Pad, 0)),
                    (byte)s.BatteryHours, (byte)s.BatteryLevel, (byte)(s.MainLevel + 100), (byte)(s.HeadphoneLevel + 100),
                    (byte)(Bit(s.GainLock, 6) | s.Standby << 5 | s.Ber >> 8 & 7), (byte)s.Ber,
                    (byte)(s.ButtonMode << 4 | s.TxType << 2 | s.MuteMode << 1 | s.TxLock),
                    (byte)(s.Gain & 0x3F)
                });
            }
            var mutes = 0;
            for (var i = 0; i < Slots.Length; i++)
                mutes |= Bit(first == 4 ? Slots[i].HeadphoneMute : Slots[i].MainMute, i);
            body.Add((byte)(first == 0 || first == 4 ? mutes : 0));
            return body.ToArray();
        }

        /// <summary>
        /// SetTelem carries the transmitter settings laid out as status bytes 5, 10 and 12.
        /// </summary>
        private static void Telemetry(SlotState s, byte options, byte standby, byte buttons)
        {
            s.Aes = (options & 0x80) != 0;
            s.SlotMode = options >> 6 & 1;
            s.PowerSwitch = options >> 4 & 3;
            s.RfPower = options >> 2 & 3;
            s.LowCut = options >> 1 & 1;
            s.Pad = (options & 1) != 0;
            s.GainLock = (standby & 0x40) != 0;
            s.Standby = standby >> 5 & 1;
            s.ButtonMode = buttons >> 4 & 3;
            s.MuteMode = buttons >> 1 & 1;
            s.TxLock = buttons & 1;
        }

        private byte[] Init()
        {
            var body = new byte[29];
            body[1] = 0x12;
            body[2] = 0x34;
            body[3] = (byte)(0x50 + SlotCount);
            // model 1 is DS88-X-D-S-N-M915 (8 slots), 5 is DS84-X-D-S-N-M915 (4 slots)
            body[4] = (byte)(SlotCount == 8 ? 1 : 5);
            // version 9.5, made 2020-06-15 (years after 2011 in the high nibble, month - 1 in the low one)
            body[5] = 95;
            body[6] = (2020 - 2011) << 4 | 5;
            body[7] = 21;
            body[8] = 15;
            body[11] = 200;
            for (var i = 0; i < 8; i++)
                body[12 + i] = (byte)Slots[i].I2SMode;
            body[20] = 20;
            body[24] = (byte)(Phantom & 1 | (HeadphoneMode & 1) << 1);
            body[25] = (byte)((1 << SlotCount) - 1);
            body[26] = (byte)PllMode;
            body[27] = (byte)OledByte;
            body[28] = 1;
            return body;
        }

        private byte[] Names(int first, int length)
        {
            return Slots.Skip(first).Take(4).SelectMany(s => Text(Encoding.ASCII.GetString(s.Name), length)).ToArray();
        }

        /// <summary>
        /// One 13-byte record per RF card of the group: RF firmware, EEPROM, PCC and bootloader
        /// versions (tenths), serial [4..6], total hours [7..9], date (years since 2011, month),
        /// day, model code.
        /// </summary>
        private byte[] RxCards(int first)
        {
            return Enumerable.Range(first, 4)
                .SelectMany(i => new byte[] { 15, 11, 20, 12, 0x12, 0x40, (byte)i, 0, 0, 100, 9 << 4 | 5, 15, 1 }).ToArray();
        }

        /// <summary>
        /// One 13-byte record per slot of the group: serial [0..3] and [4..7], model [8], PCC [9],
        /// hub firmware [10].[11], production [12]; a slot past the last is all 0 (no transmitter).
        /// </summary>
        private byte[] Transmitters(int first)
        {
            return Enumerable.Range(first, 4).SelectMany(i => i < SlotCount
                ? new byte[] { 0, 0, 0x10, (byte)i, 0, 0, 0x20, (byte)i, (byte)Slots[i].TxType, 21, 15, 3, 7 }
                : new byte[13]).ToArray();
        }

        /// <summary>
        /// The scanning slot tunes to the channel: [channel, RSSI A, RSSI B, AGC A, AGC B, status,
        /// attenuators A/B/2A/2B on]. Status 1: a slot's transmitter is on the channel (RFScanVM
        /// shows the slot name there); 0: none (Interference).
        /// </summary>
        private byte[] Scan(int slot, int channel)
        {
            Slots[slot].Channel = channel;
            var occupied = Occupied(slot, s => s.Channel == channel);
            var level = ScanLevel(channel, occupied);
            var agc = (byte)(250 - level);
            var attenuators = (byte)(AttenReading != 0 && AttenReading < 229 ? 3 : 0);
            return new[] { (byte)channel, (byte)level, (byte)level, agc, agc, Bit(occupied, 0), attenuators };
        }
    }
}
