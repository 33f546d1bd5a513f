// Stand-in for the FslWinusb WinUSB wrapper DLL: the members Connection/WinUSB.cs calls; the device behind them is BootloaderDevice.
namespace FslWinusb
{
    /// <summary>
    /// WinUSB calls on the one device this process can open. Each call returns false when no
    /// device is open, as the wrapper does without hardware.
    /// </summary>
    public static class FslWinusb
    {
        /// <summary>Pipe policy type for the transfer timeout (WinUSB's PIPE_TRANSFER_TIMEOUT).</summary>
        public const uint PIPE_TRANSFER_TIMEOUT = 0x03;

        /// <summary>Device interface GUID, split into its fields.</summary>
        public struct GUID_APP
        {
            public int DataA;
            public ushort DataB;
            public ushort DataC;
            public byte Data0;
            public byte Data1;
            public byte Data2;
            public byte Data3;
            public byte Data4;
            public byte Data5;
            public byte Data6;
            public byte Data7;
        }

        public struct USB_INTERFACE_DESCRIPTOR
        {
        }

        public struct WINUSB_PIPE_INFORMATION
        {
            public byte PipeId;
        }

        public struct WINUSB_SETUP_PACKET
        {
            public byte RequestType;
            public byte Request;
            public ushort Value;
            public ushort Index;
            public ushort Length;
        }

        /// <summary>Opens the device whose interface GUID is given; false if none is present.</summary>
        public static bool usb_open_device(GUID_APP guid)
        {
            return BootloaderDevice.Open(guid);
        }

        // The one device played here (the JM60 bootloader) has only the control endpoint, so
        // there is no pipe to query, set, write or read: these fail and move no bytes.
        public static bool usb_QueryPipe(byte AlternateInterfaceNumber, byte PipeIndex, ref WINUSB_PIPE_INFORMATION PipeInformation)
        {
            return false;
        }

        public static bool usb_SetPipePolicy(byte PipeId, uint PolicyType, uint Value, out uint Result)
        {
            Result = 0;
            return false;
        }

        public static bool usb_WritePipe(byte PipeId, ref byte[] Buffer, int BufferLength, ref uint LengthTransferred)
        {
            LengthTransferred = 0;
            return false;
        }

        public static bool usb_ReadPipe(byte PipeId, ref byte[] Buffer, int BufferLength, ref uint LengthTransferred)
        {
            LengthTransferred = 0;
            return false;
        }

        /// <summary>Information type 1 is the device speed, one byte.</summary>
        public static bool usb_QueryDeviceInformation(uint InformationType, ref uint BufferLength, ref byte[] Buffer)
        {
            return BootloaderDevice.QueryDeviceInformation(InformationType, ref BufferLength, Buffer);
        }

        /// <summary>
        /// Control transfer on endpoint 0: for an OUT request (RequestType bit 7 clear) the first
        /// BufferLength bytes of Buffer go to the device; for an IN request the device's answer is
        /// put into Buffer. LengthTransferred tells how many bytes moved.
        /// </summary>
        public static bool usb_ControlTransfer(WINUSB_SETUP_PACKET SetupPacket, ref byte[] Buffer, int BufferLength, ref uint LengthTransferred)
        {
            return BootloaderDevice.ControlTransfer(SetupPacket, Buffer, BufferLength, ref LengthTransferred);
        }
    }
}
