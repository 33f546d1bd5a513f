// Stand-in for a receiver while it takes new firmware over its serial port: the device side of the UpdateFirmware protocols (WS800 decoder, Dialog20 DFU, Mondo).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using LorneDex.WS800.Model.Command;
using ReceiverStandIn;

namespace FirmwareDeviceStandIn
{
    /// <summary>
    /// Serves one pseudo-terminal (<see cref="PortName"/>) on a background thread, answering as the
    /// update code waits for and keeping what it received:
    /// <list type="bullet">
    /// <item>Command frames FD dev slot id len body FE (ids from the Model's command types), and the
    /// short flash command FD id 00 FE that sends the device to its bootloader.</item>
    /// <item>WS800 decoder: DecoderFlashStart opens a session; each round of DecoderBlockRequest blocks
    /// (BE24 offset + data) ends with DecoderBlockCheckSum (BE24 plain sum). A wrong sum asks for the
    /// round again (error 1); otherwise the next round is asked for (error 0) until
    /// <see cref="DecoderImageLength"/> bytes are held, then DecoderSuccess.</item>
    /// <item>Dialog20 DFU: SLIP frames C0 … C0 (DB DC / DB DD escapes), a 4-byte header summing to 0,
    /// payload, CRC-16/CCITT-FALSE low byte first. Each good packet is acknowledged
    /// C0 ack&lt;&lt;3 00 00 chk C0 with ack = seq + 1; Start (3), Init (1), Data (4) and Stop (5) are kept.</item>
    /// <item>Mondo: SendMondoStart gives the size (BE32); each SendMondoData1/2 (128 bytes) is answered
    /// with an empty frame, and the SendMondoData2 after which more than the size is held with
    /// GetMondoStatus 1 (master done). The device then restarts as a Dialog20 receiver
    /// (<see cref="DialogDevice"/>) and answers the background threads' polls. A slave module is
    /// not played.</item>
    /// </list>
    /// Any other frame (the background threads' polls) is only kept while no Mondo update is done.
    /// </summary>
    public sealed class FirmwareDevice : IDisposable
    {
        private readonly PseudoTerminal _pty = new PseudoTerminal();
        private readonly Thread _thread;
        private readonly List<byte> _input = new List<byte>();
        private volatile bool _stop;
        private long _decoderRoundSum;
        private DialogDevice _receiver;

        public string PortName => _pty.PortName;

        /// <summary>Every command frame received, whole.</summary>
        public List<byte[]> Frames { get; } = new List<byte[]>();

        /// <summary>Size of the decoder flash; the session ends with DecoderSuccess once it is covered.</summary>
        public int DecoderImageLength { get; set; }
        public byte[] DecoderStartBody { get; private set; }
        /// <summary>The decoder flash as programmed, each block at its offset.</summary>
        public List<byte> DecoderMemory { get; } = new List<byte>();
        public int DecoderRepeats { get; private set; }

        public int DfuImageType { get; private set; }
        public long DfuImageSize { get; private set; }
        public int DfuInitCrc { get; private set; } = -1;
        public MemoryStream DfuImage { get; } = new MemoryStream();
        public bool DfuStopped { get; private set; }

        public long MondoSize { get; private set; }
        public List<byte> MondoReceived { get; } = new List<byte>();

        public FirmwareDevice()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "FirmwareDevice " + PortName };
            _thread.Start();
        }

        /// <summary>Whether a frame with this command id came, in the long or the short (flash) form.</summary>
        public bool Received(ICommandType id)
        {
            lock (Frames)
                return Frames.Any(f => f.Length == 4 ? f[1] == id.GetValue() : f[3] == id.GetValue());
        }

        public void Dispose()
        {
            _stop = true;
            _thread.Join(2000);
            _pty.Dispose();
        }

        private void Run()
        {
            while (!_stop)
            {
                _input.AddRange(_pty.Read(100));
                while (TakeFrame()) { }
            }
        }

        /// <summary>Handles the first whole frame in the input; false when none is there yet.</summary>
        private bool TakeFrame()
        {
            if (_input.Count == 0)
                return false;
            if (_input[0] == 0xFD && _input.Count >= 4 && _input[2] == 0x00 && _input[3] == 0xFE)
            {
                lock (Frames) Frames.Add(_input.Take(4).ToArray());
                _input.RemoveRange(0, 4);
                return true;
            }
            if (_input[0] == 0xFD)
            {
                if (_input.Count < 5 || _input.Count < _input[4] + 6)
                    return false;
                var frame = _input.Take(_input[4] + 6).ToArray();
                if (frame[frame.Length - 1] != 0xFE)
                {
                    _input.RemoveAt(0);
                    return true;
                }
                _input.RemoveRange(0, frame.Length);
                lock (Frames) Frames.Add(frame);
                OnCommand(frame);
                return true;
            }
            if (_input[0] == 0xC0)
            {
                int end = _input.IndexOf(0xC0, 1);
                if (end < 0)
                    return false;
                var slip = _input.Skip(1).Take(end - 1).ToList();
                // Each frame brings its own pair of C0; two in a row are an end and a start.
                _input.RemoveRange(0, end == 1 ? 1 : end + 1);
                if (slip.Count > 0)
                    OnSlipFrame(slip);
                return true;
            }
            _input.RemoveAt(0);
            return true;
        }

        private void OnCommand(byte[] f)
        {
            byte device = f[1], slot = f[2], id = f[3];
            var body = f.Skip(5).Take(f[4]).ToArray();

            if (id == CommandType.DecoderFlashStart.GetValue())
            {
                DecoderStartBody = body;
                DecoderMemory.Clear();
                _decoderRoundSum = 0;
                Reply(device, slot, CommandType.DecoderBlockRequest, 0, 0, 0);
            }
            else if (id == CommandType.DecoderBlockRequest.GetValue())
            {
                int offset = (body[0] << 16) | (body[1] << 8) | body[2];
                for (int i = 3; i < body.Length; i++)
                {
                    while (DecoderMemory.Count <= offset + i - 3)
                        DecoderMemory.Add(0xFF);
                    DecoderMemory[offset + i - 3] = body[i];
                    _decoderRoundSum += body[i];
                }
            }
            else if (id == CommandType.DecoderBlockCheckSum.GetValue())
            {
                long sent = (body[0] << 16) | (body[1] << 8) | body[2];
                bool good = sent == (_decoderRoundSum & 0xFFFFFF);
                _decoderRoundSum = 0;
                if (!good)
                {
                    DecoderRepeats++;
                    Reply(device, slot, CommandType.DecoderBlockRequest, 0, 0, 1);
                }
                else if (DecoderMemory.Count >= DecoderImageLength)
                    Reply(device, slot, CommandType.DecoderSuccess);
                else
                    Reply(device, slot, CommandType.DecoderBlockRequest, 0, 0, 0);
            }
            else if (id == RenlatoCommandType.SendMondoStart.GetValue())
            {
                MondoSize = ((long)body[0] << 24) | ((long)body[1] << 16) | ((long)body[2] << 8) | body[3];
                MondoReceived.Clear();
            }
            else if (id == RenlatoCommandType.SendMondoData1.GetValue() || id == RenlatoCommandType.SendMondoData2.GetValue())
            {
                MondoReceived.AddRange(body);
                if (id == RenlatoCommandType.SendMondoData2.GetValue() && MondoReceived.Count > MondoSize)
                {
                    Reply(device, slot, RenlatoCommandType.GetMondoStatus, 1);
                    // The device restarts on the new module firmware; up again, it answers what it is asked.
                    _receiver = new DialogDevice(true);
                }
                else
                    Reply(device, slot, new RenlatoCommandType(id));
            }
            else if (_receiver != null)
                _pty.Write(_receiver.Answer(f));
        }

        private void Reply(byte device, byte slot, ICommandType id, params byte[] body)
        {
            var frame = new List<byte> { 0xFD, device, slot, id.GetValue(), (byte)body.Length };
            frame.AddRange(body);
            frame.Add(0xFE);
            _pty.Write(frame.ToArray());
        }

        private void OnSlipFrame(List<byte> escaped)
        {
            var p = new List<byte>();
            for (int i = 0; i < escaped.Count; i++)
            {
                if (escaped[i] == 0xDB && i + 1 < escaped.Count)
                    p.Add(escaped[++i] == 0xDC ? (byte)0xC0 : (byte)0xDB);
                else
                    p.Add(escaped[i]);
            }
            if (p.Count < 6 || ((p[0] + p[1] + p[2] + p[3]) & 0xFF) != 0)
                return;
            int length = (p[1] >> 4) | (p[2] << 4);
            if (p.Count != 4 + length + 2 || Crc16(p, 0, 4 + length) != (p[4 + length] | (p[5 + length] << 8)))
                return;

            var payload = p.Skip(4).Take(length).ToArray();
            switch (payload[0])
            {
                case 3:
                    DfuImageType = payload[4];
                    // Sizes follow as SoftDevice, bootloader, application (LE32 each).
                    int at = DfuImageType == 1 ? 8 : DfuImageType == 2 ? 12 : 16;
                    DfuImageSize = BitConverter.ToUInt32(payload, at);
                    DfuImage.SetLength(0);
                    break;
                case 1:
                    DfuInitCrc = payload[16] | (payload[17] << 8);
                    break;
                case 4:
                    DfuImage.Write(payload, 4, payload.Length - 4);
                    break;
                case 5:
                    DfuStopped = true;
                    break;
            }
            byte ack = (byte)((((p[0] & 7) + 1) % 8) << 3);
            _pty.Write(new byte[] { 0xC0, ack, 0x00, 0x00, (byte)(0x100 - ack), 0xC0 });
        }

        /// <summary>CRC-16/CCITT-FALSE: polynomial 0x1021, start 0xFFFF, no reflection, no final XOR.</summary>
        private static int Crc16(IList<byte> data, int from, int count)
        {
            int crc = 0xFFFF;
            for (int i = from; i < from + count; i++)
            {
                crc ^= data[i] << 8;
                for (int b = 0; b < 8; b++)
                    crc = (crc & 0x8000) != 0 ? ((crc << 1) ^ 0x1021) & 0xFFFF : (crc << 1) & 0xFFFF;
            }
            return crc;
        }
    }
}
