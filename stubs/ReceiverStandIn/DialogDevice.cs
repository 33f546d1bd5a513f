// Stand-in for a Dialog20 (2 slots) or Dialog10 (1 slot) receiver answering the Renlato protocol (RenlatoCommandType ids).
using System.Collections.Generic;
using System.Linq;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.Slot;

namespace ReceiverStandIn
{
    /// <summary>
    /// The Dialog reply bodies, laid out as the Repository's Command/RenlatoCommand adapters read
    /// them. The slot after the last of Mute and SetVolume (2 on a Dialog20, 1 on a Dialog10) is
    /// the shared headphone output.
    /// </summary>
    public sealed class DialogDevice : Device
    {
        private const int TxNameLength = 17;

        // The status fields carry the Model enum values SetTXParams sends (RF power, power switch,
        // button, mute mode, lock, low cut); the transmitter type has its own codes, indexed by
        // TransmiterType: Boundary 4, Bodypack 1, HandHeld 2, Podium 3. Status 3 is "locked".
        private static readonly int[] TxTypeCode = { 4, 1, 2, 3 };
        private const int TxLockOk = 3;

        public DialogDevice(bool twoSlots) : base(twoSlots ? 2 : 1, 10)
        {
            ReceiverName = Text(twoSlots ? "DIALOG20 STAND-IN" : "DIALOG10 STAND-IN", 26);
            Slots[0].Name = Text("  LECTERN", TxNameLength);
            Slots[1].Name = Text("  AUDIENCE", TxNameLength);
            Slots[1].Channel = 0;
            // Good reception as the Dialog windows read RF: RenlatoWindowVM alerts LOW RF under 195.
            foreach (var s in Slots)
            {
                s.RfA = 210;
                s.RfB = 220;
            }
            StoreFactoryPreset();

            Get(RenlatoCommandType.ReadStatus, r => Status());
            Get(RenlatoCommandType.GetInit, r => Init());
            Get(RenlatoCommandType.GetRcvrName, r => ReceiverName);
            Get(RenlatoCommandType.GetNames, r => Slots[r.Slot & 1].Name.Take(10).ToArray());
            Get(RenlatoCommandType.GetTXNames, r => Slots.Take(SlotCount).SelectMany(s => s.Name).ToArray());
            Get(RenlatoCommandType.GetPresetNames, r => PresetNameGroup(r.Slot));
            Get(RenlatoCommandType.GetTourMode, r => Slots.Take(SlotCount).Select(s => Bit(s.TourMode, 0)).ToArray());
            Get(RenlatoCommandType.GetAESKey, r => Slots[r.Slot & 1].AesKey);
            Get(RenlatoCommandType.ReadGPIOConfig, r => Gpio);
            Get(RenlatoCommandType.GetRedundancy, r => new[] { Bit(Redundancy, 0), (byte)Slots[0].LedMode, (byte)Slots[1].LedMode });
            Get(RenlatoCommandType.GetSync, r => Sync());
            Get(RenlatoCommandType.GetTemp, r => new[] { (byte)TemperatureQuarterC });
            Get(RenlatoCommandType.GetTXInfo, r => new byte[] { 0, 0, 0x30, r.Slot, 0, 0, 0x40, r.Slot, (byte)Slots[r.Slot & 1].TxType, 21, 15, 4, 9 });
            Get(RenlatoCommandType.BootloaderVersion, r => new byte[] { 13, 0xFF });
            Get(RenlatoCommandType.GetMondoVersion, r => new byte[] { 1, 2, 3, 4 });
            Get(RenlatoCommandType.GetRXCount, r => new byte[] { 0 });
            // Factory tests: the buttons read inverted (a cleared bit is a pressed button); a loop cable
            // brings the GPIO outputs back inverted and closes the PLink loop (1), without one the
            // GPIO inputs stay high and the PLink reads 0.
            Get(RenlatoCommandType.OLEDTest, r => new[] { (byte)~PressedButtons });
            Get(RenlatoCommandType.GPIOTest, r => new[] { (byte)(LoopCables ? ~r[0] & 3 : 3) });
            Get(RenlatoCommandType.PLinkTest, r => new[] { Bit(LoopCables, 0) });
            // The AGC of 2400 to 2482 MHz, low (strong) on the frequencies the slots' channels use
            Get(RenlatoCommandType.ScanChannel, r => new byte[] { 0 }.Concat(Enumerable.Range(0, 83).Select(f => (byte)(250 - ScanLevel(f, Occupied(-1, s => Uses(s, f)))))).ToArray(),
                RenlatoCommandType.GetRSSI);

            Set(RenlatoCommandType.SetTXParams, r => Parameters(Slots[r.Slot & 1], r));
            Set(RenlatoCommandType.SetTXName, r => Slots[r.Slot & 1].Name = r.Body);
            Set(RenlatoCommandType.SetVolume, r => Output(r.Slot, s => s.MainLevel = r[0] - 100, s => s.HeadphoneLevel = r[0] - 100));
            Set(RenlatoCommandType.Mute, r => Output(r.Slot, s => s.MainMute = r[0] != 0, s => s.HeadphoneMute = r[0] != 0));
            Set(RenlatoCommandType.SetRcvrName, r => ReceiverName = r.Body);
            Set(RenlatoCommandType.SetOLEDTimer, r => OledByte = r[0]);
            Set(RenlatoCommandType.SavePreset, SavePreset);
            Set(RenlatoCommandType.LoadPreset, LoadPreset);
            Set(RenlatoCommandType.SetTourMode, r => { for (var i = 0; i < SlotCount; i++) Slots[i].TourMode = r[i] != 0; });
            Set(RenlatoCommandType.SetAESKey, r => Slots[r.Slot & 1].AesKey = r.Body);
            Set(RenlatoCommandType.SetGPIOConfig, r => Gpio = r.Body);
            Set(RenlatoCommandType.SetRedundancy, r => Redundancy = r[0] == 1);
            Set(RenlatoCommandType.SetSN, r => Serial = r.Body.Take(4).ToArray());
        }

        public override string Description => SlotCount == 2 ? "a Dialog20 receiver (2 slots)" : "a Dialog10 receiver (1 slot)";

        public byte[] Gpio { get; set; } = new byte[8];

        public bool Redundancy { get; set; }

        /// <summary>
        /// Front-panel buttons held down, bit per button (master 1-4, then slave 1-4); none.
        /// </summary>
        public int PressedButtons { get; set; }

        /// <summary>
        /// Whether the GPIO and PLink loop-back test cables are fitted; they are not.
        /// </summary>
        public bool LoopCables { get; set; }

        /// <summary>
        /// The four serial bytes GetInit starts with, most significant first; SetSN writes them.
        /// </summary>
        public byte[] Serial { get; set; }

        /// <summary>
        /// The slots' main outputs, then the headphone output they share (slot SlotCount).
        /// </summary>
        private void Output(int slot, System.Action<SlotState> main, System.Action<SlotState> headphone)
        {
            if (slot < SlotCount)
                main(Slots[slot]);
            else
                Slots.ToList().ForEach(headphone);
        }

        /// <summary>
        /// Whether the slot's channel (counted from 0, as the frames carry it) uses 2400 + offset MHz.
        /// As RenlatoRFReferences lays them out, a channel uses one frequency in each 20 MHz block
        /// from 2402 MHz, 2 MHz apart from channel to channel in Wide mode and 1 MHz in Narrow.
        /// </summary>
        private static bool Uses(SlotState s, int offset)
        {
            var first = 2 + s.Channel * (s.SlotMode == (int)RenlatoChannelMode.Narrow ? 1 : 2);
            return offset >= first && offset < first + 80 && (offset - first) % 20 == 0;
        }

        /// <summary>
        /// SetTXParams: [0] channel, [1] gain, [2] RF power, [3] pad, [4] power switch, [5] button,
        /// [6] mute mode, [7] lock, [8] standby, [9] gain lock, [10] low cut, [11] redundancy,
        /// [12] auto scan, [13] LED mode, [15] channel mode (shared by both slots).
        /// </summary>
        private void Parameters(SlotState s, Request r)
        {
            s.Channel = r[0];
            s.Gain = r[1];
            s.RfPower = r[2];
            s.Pad = r[3] != 0;
            s.PowerSwitch = r[4];
            s.ButtonMode = r[5];
            s.MuteMode = r[6];
            s.TxLock = r[7];
            s.Standby = r[8];
            s.GainLock = r[9] != 0;
            s.LowCut = r[10];
            Redundancy = r[11] != 0;
            s.AutoScan = r[12];
            s.LedMode = r[13];
            foreach (var slot in Slots)
                slot.SlotMode = r[15];
        }

        /// <summary>
        /// 19 bytes: nine fields per slot, interleaved (slot 1 at even, slot 2 at odd offsets): RF A,
        /// RF B, battery, status bits, audio, BER, channel, alert bits, gain; then the option bits.
        /// A Dialog10 leaves slot 2 at 0.
        /// </summary>
        private byte[] Status()
        {
            var body = new byte[19];
            for (var k = 0; k < SlotCount; k++)
            {
                var s = Slots[k];
                var fields = new[]
                {
                    s.RfA, s.RfB, s.BatteryLevel / 2, TxLockOk | s.PowerSwitch << 2 | s.RfPower << 4 | s.LowCut << 6,
                    s.Audio, s.Ber, s.Channel,
                    s.TxLock | TxTypeCode[s.TxType] << 1 | s.ButtonMode << 4 | s.MuteMode << 6 | Bit(s.MainMute, 7),
                    s.Gain
                };
                for (var j = 0; j < fields.Length; j++)
                    body[2 * j + k] = (byte)fields[j];
            }
            body[18] = (byte)(Bit(Slots[0].HeadphoneMute, 0) | Slots[0].AutoScan << 1 | Slots[1].AutoScan << 2
                              | Slots[0].Standby << 3 | Slots[1].Standby << 5 | Slots[0].SlotMode << 7);
            return body;
        }

        private byte[] Init()
        {
            var body = new List<byte>(Serial ?? new byte[] { 0x00, 0x01, 0x02, (byte)(0x30 + SlotCount) }) { 0, 0, 0x01, 0x02 };
            // model 1 is a Dialog 20, 2 a Dialog 10; PCB 0x18 is 4.0
            body.AddRange(new byte[] { (byte)(SlotCount == 2 ? 1 : 2), 0x18 });
            body.AddRange(new[] { (byte)(Slots[0].MainLevel + 100), (byte)(Slots[1].MainLevel + 100), (byte)(Slots[0].HeadphoneLevel + 100), (byte)OledByte });
            // RF firmware build 9 on RF hardware 1.7 in both cards ("1.7.9"), Bluetooth 1.1, production 5
            body.AddRange(new byte[] { 9, 9, 17, 17, 11, 5 });
            return body.ToArray();
        }
    }
}
