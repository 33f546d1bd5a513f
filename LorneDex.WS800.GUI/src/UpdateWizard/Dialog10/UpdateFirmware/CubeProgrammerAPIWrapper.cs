using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace LorneDex.WS800.GUI.ViewModel.UpdateWizard.Dialog10.UpdateFirmware
{
    /// <summary>
    /// P/Invoke wrapper around the programmer library's DFU functions. Every import uses the Cdecl
    /// calling convention.
    /// </summary>
    public static class CubeProgrammerAPIWrapper
    {
        /// <summary>
        /// Field order and the fixed ByValTStr sizes must match the native struct exactly, because
        /// the marshaller copies it field by field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class generalInf
        {
            public UInt16 deviceId;
            public Int32 flashSize;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
            public string type;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
            public string cpu;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
            public string name;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
            public string series;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 150)]
            public string description;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
            public string revisionId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
            public string board;

            public generalInf()
            {
            }
        }

        /// <summary>
        /// Its marshalled size is the stride used to walk the native array in GetDFUDeviceList, so
        /// any change to its fields or sizes shifts every item after the first.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class dfuDeviceInfo
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 10)]
            public string usbIndex;

            public Int32 busNumber;
            public Int32 addressNumber;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
            public string productId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
            public string serialNumber;

            public uint dfuVersion;
        }

        public enum DebugResetMode
        {
            SoftwareReset,
            HardwareReset,
            CoreReset
        }

        public delegate void InitProgressBar();

        /// <summary>
        /// The message arrives as a wide (UTF-16) string.
        /// </summary>
        public delegate void LogMessageReceived(int messageType, [MarshalAs(UnmanagedType.LPWStr)] string message);

        public enum MSGTYPE
        {
            Normal,             //!< Normal messages type
            Info,               //!< Information messages type
            GreenInfo,          //!< Green information messages type
            Title,              //!< Title message type
            Warning,            //!< Warning messages type
            Error,              //!< Error messages type
            Verbosity_1,        //!< Verbosity level 1 messages type
            Verbosity_2,        //!< Verbosity level 2 messages type
            Verbosity_3,        //!< Verbosity level 3 messages type
            GreenInfoNoPopup,   //!< Use to inform user but does not req the popup
            WarningNoPopup,
            ErrorNoPopup,

        }

        // Summary:
        //     wrapping of the Cubeprog NativeMethods
        public static class NativeMethods
        {
            /// <summary>
            /// Sets the appended absolute loaders directory path. The function is used when correct absolute path is not set automatically, for example, the problem have occurred with system environment variable. The function is Windows-specific. Arguments:  path - a path to the CubeProgrammerApi loaders folder Return value: NULL if the calculation was successful, otherwise errorMessage.
            /// </summary>
            /// <param name="path">a path to the CubeProgrammerApi loaders folder </param>
            [DllImport(dllName: "CubeProgrammer_API.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "setLoadersPath")]
            public static extern void SetLoadersPath(string path);

            /// <summary>
            /// The field order must match the native callback table. The library calls each
            /// delegate by its position.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public struct DisplayCallbacks
            {
                public InitProgressBar initProgressBar;
                public LogMessageReceived logMessage;
                public ProgressBarUpdateReceived loadBar;
            }

            [DllImport(dllName: "CubeProgrammer_API.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "setDisplayCallbacks")]
            public static extern void SetDisplayCallbacks(ref DisplayCallbacks callbacks);

            [DllImport(dllName: "CubeProgrammer_API.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern Int32 getDfuDeviceList(IntPtr dfuList, uint iPID, uint iVID);

            [DllImport(dllName: "CubeProgrammer_API.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern Int32 connectDfuBootloader(string usbIndex);

            [DllImport(dllName: "CubeProgrammer_API.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            internal static extern Int32 downloadFile(StringBuilder filePath, UInt32 address, UInt32 skipErase, UInt32 isVerify, StringBuilder binPath);

            [DllImport(dllName: "CubeProgrammer_API.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void deleteInterfaceList();

            [DllImport(dllName: "CubeProgrammer_API.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void disconnect();

            /// <summary>
            /// The reset mode is passed as a 32-bit unsigned value: 0 for software, 1 for hardware
            /// and 2 for core.
            /// </summary>
            [DllImport(dllName: "CubeProgrammer_API.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "reset")]
            internal static extern Int32 /* = ErrorCode */ Reset([MarshalAs(UnmanagedType.U4)] DebugResetMode rstMode);
        }

        public delegate void ProgressBarUpdateReceived(int currentProgress, int total);

        /// <summary>
        /// Points the library at the CubeProgrammerApiFlashLoader folder beside the executable. It
        /// relies on BaseDirectory ending with a path separator.
        /// </summary>
        public static void SetLoadersPath()
        {
            var dllFlashLoaderPath = AppDomain.CurrentDomain.BaseDirectory + "CubeProgrammerApiFlashLoader";
            NativeMethods.SetLoadersPath(dllFlashLoaderPath);
        }

        public static void Disconnect()
        {
            NativeMethods.disconnect();
        }

        public static void SetDisplayCallbacks(NativeMethods.DisplayCallbacks callbacksHandle)
        {
            NativeMethods.SetDisplayCallbacks(ref callbacksHandle);
        }

        public static int ConnectDfuBootloader(string usbIndex)
        {
            return NativeMethods.connectDfuBootloader(usbIndex);
        }

        /// <summary>
        /// Writes the file starting at the fixed address 0x08000000, with erase enabled and
        /// verification after the write. An empty StringBuilder is passed as binPath.
        /// </summary>
        public static int StartProgramDFUDevice(string filePath)
        {
            uint isVerify = 1;

            // to skip the destination area erase [0 enable, 1 disable]
            uint skipErase = 0;

            // A nonzero return means the download failed, and callers treat it that way.
            return NativeMethods.downloadFile(new StringBuilder().Append(filePath), 0x08000000, skipErase, isVerify, new StringBuilder());
        }

        /// <summary>
        /// The native call writes the address of its device array into the pointer-sized slot in
        /// buffer. Only that slot is freed here.
        /// </summary>
        public static IList<dfuDeviceInfo> GetDFUDeviceList()
        {
            // Allocate a pointer to pointer of xIntPtr value
            IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(IntPtr)));

            IList<dfuDeviceInfo> result = new List<dfuDeviceInfo>();
            try
            {
                // Get the size of dfuDeviceInfo structure.
                int size = Marshal.SizeOf(typeof(dfuDeviceInfo));

                // Call the method that returns the list of dfu devices connected
                // to this machine.
                int deviceQty = NativeMethods.getDfuDeviceList(buffer, 57105 /* PID */, 1155 /* VID */);

                // This will contain the address pointer to the structure array who
                // contains connected devices information.
                IntPtr iDeviceListPtr = Marshal.PtrToStructure<IntPtr>(buffer);

                // Go through the array to get the informations about a single, connected
                // device using the pre-calculated size of this structure.
                for (int i = 0; i < deviceQty; i++)
                {
                    // To get the item at actual position, the structure size must multiplied by i.
                    dfuDeviceInfo item = Marshal.PtrToStructure<dfuDeviceInfo>(iDeviceListPtr + (i * size));
                    // PtrToStructure makes a managed copy, so the returned items stay usable after
                    // DeleteInterfaceList. A zero or negative deviceQty gives an empty list, e.g.
                    // with three devices, item 2 is read at the array address plus 2 × size.
                    result.Add(item);
                }
            }
            finally
            {
                // Free the allocated memory with XIntPtr.
                Marshal.FreeHGlobal(buffer);
            }

            // return the list of found devices.
            return result;
        }

        public static void DeleteInterfaceList()
        {
            NativeMethods.deleteInterfaceList();
        }
    }
}
