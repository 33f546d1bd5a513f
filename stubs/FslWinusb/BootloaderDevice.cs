// Stand-in for the device behind the FslWinusb WinUSB wrapper: the TX hub's JM60 in bootloader mode, kept in process.
using System;

namespace FslWinusb
{
    /// <summary>
    /// The TX-hub JM60 bootloader as Bootloader.cs drives it, on interface GUID
    /// a54e04ad-e06a-4a03-95bb-25aacc4e6cca, through vendor control requests on endpoint 0:
    /// <list type="bullet">
    /// <item>OUT 0x82 erase: Index = first address, Value = last address (inclusive); the range becomes 0xFF.</item>
    /// <item>OUT 0x81 program: Value = first address, Index = last address (inclusive), Length = byte count,
    /// data = the first Length bytes of the buffer, written at their addresses; refused unless the range is erased (0xFF).</item>
    /// <item>IN 0x8F status, 1 byte: 1 when the last erase/program was done, 0xFF when it was refused, 0 before any.</item>
    /// </list>
    /// One device is present from the start; it keeps its memory across opens.
    /// </summary>
    public static class BootloaderDevice
    {
        private const byte RequestProgram = 0x81;
        private const byte RequestErase = 0x82;
        private const byte RequestStatus = 0x8F;
        private const byte StatusDone = 0x01;
        private const byte StatusRefused = 0xFF;
        private const uint DeviceSpeed = 1;
        private const byte FullSpeed = 0x02;

        private static readonly Guid InterfaceGuid = new Guid("a54e04ad-e06a-4a03-95bb-25aacc4e6cca");
        private static readonly object Gate = new object();
        private static bool _open;
        private static byte _status;

        /// <summary>The 64 KiB the bootloader erases and programs, blank (0xFF) at start.</summary>
        public static byte[] Memory { get; } = NewBlankMemory();

        private static byte[] NewBlankMemory()
        {
            var memory = new byte[0x10000];
            Array.Fill(memory, (byte)0xFF);
            return memory;
        }

        internal static bool Open(FslWinusb.GUID_APP guid)
        {
            var asked = new Guid(guid.DataA, (short)guid.DataB, (short)guid.DataC, guid.Data0, guid.Data1,
                guid.Data2, guid.Data3, guid.Data4, guid.Data5, guid.Data6, guid.Data7);
            lock (Gate)
            {
                _open = asked == InterfaceGuid;
                return _open;
            }
        }

        internal static bool QueryDeviceInformation(uint informationType, ref uint bufferLength, byte[] buffer)
        {
            lock (Gate)
            {
                if (!_open || informationType != DeviceSpeed || bufferLength < 1 || buffer == null || buffer.Length < 1)
                    return false;
                buffer[0] = FullSpeed;
                bufferLength = 1;
                return true;
            }
        }

        internal static bool ControlTransfer(FslWinusb.WINUSB_SETUP_PACKET setup, byte[] buffer, int bufferLength, ref uint lengthTransferred)
        {
            lengthTransferred = 0;
            lock (Gate)
            {
                if (!_open)
                    return false;

                bool deviceToHost = (setup.RequestType & 0x80) != 0;
                if (deviceToHost)
                {
                    if (setup.Request != RequestStatus || bufferLength < 1 || buffer == null || buffer.Length < 1)
                        return false;
                    buffer[0] = _status;
                    lengthTransferred = 1;
                    return true;
                }

                switch (setup.Request)
                {
                    case RequestErase:
                        _status = Erase(setup.Index, setup.Value) ? StatusDone : StatusRefused;
                        break;
                    case RequestProgram:
                        _status = Program(setup.Value, setup.Index, setup.Length, buffer, bufferLength) ? StatusDone : StatusRefused;
                        break;
                    default:
                        return false;
                }
                lengthTransferred = (uint)Math.Max(bufferLength, 0);
                return true;
            }
        }

        private static bool Erase(ushort first, ushort last)
        {
            if (last < first)
                return false;
            Array.Fill(Memory, (byte)0xFF, first, last - first + 1);
            return true;
        }

        private static bool Program(ushort first, ushort last, ushort count, byte[] data, int dataLength)
        {
            if (last < first || last - first + 1 != count || dataLength < count || data == null || data.Length < count)
                return false;
            // Flash is written only where it was erased.
            if (Array.FindIndex(Memory, first, count, b => b != 0xFF) >= 0)
                return false;
            Array.Copy(data, 0, Memory, first, count);
            return true;
        }
    }
}
