// Stand-in for a LorneDex receiver's command handling: one state that every set changes and every get reads back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LorneDex.WS800.Model.Command;

namespace ReceiverStandIn
{
    /// <summary>
    /// A request frame: FD device slot id len body FE.
    /// </summary>
    public sealed class Request
    {
        public Request(byte[] frame)
        {
            Frame = frame;
            Device = frame[1];
            Slot = frame[2];
            Id = frame[3];
            Body = frame.Skip(5).Take(frame[4]).ToArray();
        }

        public byte[] Frame { get; }
        public byte Device { get; }
        public byte Slot { get; }
        public byte Id { get; }
        public byte[] Body { get; }

        public byte this[int index] => index < Body.Length ? Body[index] : (byte)0;
    }

    /// <summary>
    /// One slot of the receiver: the channel strip and the transmitter synced to it. Enum-like
    /// fields hold the Model enum values (TxRfPower, PowerSwitchMode, ...).
    /// </summary>
    public sealed class SlotState
    {
        public int Channel;
        public int RfA = 60;
        public int RfB = 70;
        public int Audio = 24;
        public int BatteryLevel = 80;
        public int BatteryHours = 10;
        public int Ber = 0;
        public int MainLevel = -10;
        public int HeadphoneLevel = -20;
        public bool MainMute;
        public bool HeadphoneMute;
        public int Gain = 30;
        public int RfPower;
        public int PowerSwitch;
        public int LowCut;
        public bool Pad;
        public bool GainLock;
        public int Standby;
        public int ButtonMode;
        public int MuteMode;
        public int TxLock;
        public int TxType = 1;
        public bool Aes;
        public int SlotMode;
        public int I2SMode = 1;
        public bool TourMode;
        public byte[] AesKey = new byte[0];
        public int AutoScan;
        public int LedMode;
        public byte[] Name;

        public SlotState Copy()
        {
            return (SlotState)MemberwiseClone();
        }
    }

    /// <summary>
    /// What both receiver families share: the command table, the slots and the presets. A get
    /// answers with a body read from the state; a set changes the state and is answered with its
    /// own frame; a command the receiver does not know is answered the same way. Device and slot
    /// bytes are echoed.
    /// </summary>
    public abstract class Device
    {
        private readonly Dictionary<byte, Func<Request, byte[]>> _gets = new Dictionary<byte, Func<Request, byte[]>>();
        private readonly Dictionary<byte, byte> _replyIds = new Dictionary<byte, byte>();
        private readonly Dictionary<byte, Action<Request>> _sets = new Dictionary<byte, Action<Request>>();
        private readonly SlotState[][] _presetSlots;

        protected Device(int slotCount, int presetCount)
        {
            SlotCount = slotCount;
            // Eight slots in every model, so a group read at slot 4 of a 4-slot receiver has data.
            Slots = Enumerable.Range(0, 8).Select(i => new SlotState { Channel = i + 1 }).ToArray();
            PresetNames = Enumerable.Range(0, presetCount).Select(i => Text(i == 0 ? "DEFAULT" : "PRESET " + i, 10)).ToArray();
            _presetSlots = new SlotState[presetCount][];
        }

        public abstract string Description { get; }

        public int SlotCount { get; }

        public SlotState[] Slots { get; }

        public byte[] ReceiverName { get; set; }

        public byte[][] PresetNames { get; }

        public int OledByte { get; set; }

        public int TemperatureQuarterC { get; set; } = 100;

        public byte[] Answer(byte[] frame)
        {
            var request = new Request(frame);
            lock (this)
            {
                if (_gets.TryGetValue(request.Id, out var get))
                    return Frame(request, _replyIds.TryGetValue(request.Id, out var replyId) ? replyId : request.Id, get(request));
                if (_sets.TryGetValue(request.Id, out var set))
                    set(request);
            }
            return request.Frame;
        }

        protected void Get(ICommandType id, Func<Request, byte[]> body, ICommandType replyId = null)
        {
            _gets[id.GetValue()] = body;
            if (replyId != null)
                _replyIds[id.GetValue()] = replyId.GetValue();
        }

        protected void Set(ICommandType id, Action<Request> apply)
        {
            _sets[id.GetValue()] = apply;
        }

        /// <summary>
        /// Preset 0 brings back the slots as they are when this is called.
        /// </summary>
        protected void StoreFactoryPreset()
        {
            _presetSlots[0] = CopySlots();
        }

        /// <summary>
        /// SavePreset [number, 10 characters]: stores the name and the current slots.
        /// </summary>
        protected void SavePreset(Request request)
        {
            var number = request[0];
            if (number >= PresetNames.Length || request.Body.Length < 2)
                return;
            PresetNames[number] = Text(Encoding.ASCII.GetString(request.Body, 1, Math.Min(10, request.Body.Length - 1)), 10);
            _presetSlots[number] = CopySlots();
        }

        /// <summary>
        /// LoadPreset [number]: brings back the stored slots; a preset never saved leaves them.
        /// </summary>
        protected void LoadPreset(Request request)
        {
            var stored = request[0] < _presetSlots.Length ? _presetSlots[request[0]] : null;
            if (stored != null)
                for (var i = 0; i < Slots.Length; i++)
                    Slots[i] = stored[i].Copy();
        }

        /// <summary>
        /// The 10-character names of presets first to first + 3; numbers past the last are blank.
        /// </summary>
        protected byte[] PresetNameGroup(int first)
        {
            return Enumerable.Range(first, 4).SelectMany(i => i < PresetNames.Length ? PresetNames[i] : Text("", 10)).ToArray();
        }

        /// <summary>
        /// Bit i of the first byte: a transmitter is synced to slot i; of the second: it also holds
        /// the slot's tour-mode key.
        /// </summary>
        protected byte[] Sync()
        {
            int synced = 0, keys = 0;
            for (var i = 0; i < SlotCount; i++)
            {
                synced |= 1 << i;
                keys |= Bit(Slots[i].TourMode && Slots[i].AesKey.Length > 0, i);
            }
            return new[] { (byte)synced, (byte)keys };
        }

        /// <summary>
        /// Whether a transmitter of a slot other than the scanning one sits on what is scanned.
        /// </summary>
        protected bool Occupied(int scanningSlot, Func<SlotState, bool> sitsOn)
        {
            return Slots.Take(SlotCount).Where((s, i) => i != scanningSlot).Any(sitsOn);
        }

        /// <summary>
        /// The level of a channel at the antennas during a scan, 0 (quiet) to 255: loud where a
        /// transmitter sits. The AGC the scans report is 250 minus it: low (strong) there.
        /// </summary>
        protected static int ScanLevel(int channel, bool occupied)
        {
            return occupied ? 200 : 20 + channel % 7;
        }

        protected static byte[] Text(string text, int length, byte pad = 0x20)
        {
            var bytes = Enumerable.Repeat(pad, length).ToArray();
            var ascii = Encoding.ASCII.GetBytes(text);
            Array.Copy(ascii, bytes, Math.Min(length, ascii.Length));
            return bytes;
        }

        protected static byte Bit(bool value, int shift)
        {
            return (byte)((value ? 1 : 0) << shift);
        }

        private static byte[] Frame(Request request, byte id, byte[] body)
        {
            var frame = new List<byte> { 0xFD, request.Device, request.Slot, id, (byte)body.Length };
            frame.AddRange(body);
            frame.Add(0xFE);
            return frame.ToArray();
        }

        private SlotState[] CopySlots()
        {
            return Slots.Select(s => s.Copy()).ToArray();
        }
    }
}
