using log4net;
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;

namespace LorneDex.WS800.Common.Utilities
{
    /// <summary>
    /// P/Invoke declarations for DIFxAPI that preinstall and uninstall driver packages, plus a
    /// callback that writes the library's log events to log4net.
    /// </summary>
    public static class DriverHelper
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region DLL Contstants

        // DriverPackageInstall Flags
        public const int DRIVER_PACKAGE_REPAIR = 0x00000001; // Repair (reinstall all files)
        /// <summary>
        /// Each flag is a single bit and they can be combined, e.g. DRIVER_PACKAGE_SILENT |
        /// DRIVER_PACKAGE_FORCE gives 0x6.
        /// </summary>
        public const int DRIVER_PACKAGE_SILENT = 0x00000002; // Quiet mode
        public const int DRIVER_PACKAGE_FORCE = 0x00000004; // Force overwrite files in use
        public const int DRIVER_PACKAGE_ONLY_IF_DEVICE_PRESENT = 0x00000008; // Install only if Device is present
        public const int DRIVER_PACKAGE_LEGACY_MODE = 0x00000010; // Force install in legacy mode

        // DriverPackageUninstall Flags
        public const int DRIVER_PACKAGE_DELETE_FILES = 0x00000020; // Delete all the driver package files
        #endregion


        #region Install driver
        // Preinstalls the driver package described by the given INF file path
        [SecurityCritical]
        [HandleProcessCorruptedStateExceptions]
        public static long DriverPackagePreinstall([MarshalAs(UnmanagedType.LPTStr)] string DriverPackageInfPath, int Flags)
        {
            return DriverPackagePreinstallNative(DriverPackageInfPath, Flags);
        }

        [DllImport("DIFxAPI.dll", CharSet = CharSet.Auto, EntryPoint = "DriverPackagePreinstall")]
        private static extern uint DriverPackagePreinstallNative([MarshalAs(UnmanagedType.LPTStr)] string DriverPackageInfPath, int Flags);
        #endregion

        #region Set driver install log
        // Registers the logging routine that receives the driver install events
        [SecurityCritical]
        [HandleProcessCorruptedStateExceptions]
        [DllImport("DIFxAPI.dll", CharSet = CharSet.Auto)]
        public static extern int SetDifxLogCallback(DIFXAPILOGCALLBACK LogCallback, IntPtr CallbackContext);

        // Declare the driver install log callback function
        public delegate void DIFXAPILOGCALLBACK(DIFXAPI_LOG EventType,
                                            int ErrorCode,
                                            [MarshalAs(UnmanagedType.LPTStr)] string EventDescription,
                                            IntPtr CallbackContext);

        // Define the driver log type enumeration
        public enum DIFXAPI_LOG
        {
            /// <summary>
            /// These values must match the event codes that the native library passes to the
            /// callback.
            /// </summary>
            DIFXAPI_SUCCESS = 0,
            DIFXAPI_INFO = 1,
            DIFXAPI_WARNING = 2,
            DIFXAPI_ERROR = 3
        }

        // Save the driver installation log into the application log
        public static void InstallLogCallback(DIFXAPI_LOG EventType, int ErrorCode, [MarshalAs(UnmanagedType.LPTStr)] string EventDescription, IntPtr CallbackContext)
        {
            // Event types outside these four are dropped without being logged.
            switch (EventType)
            {
                case DIFXAPI_LOG.DIFXAPI_SUCCESS:
                case DIFXAPI_LOG.DIFXAPI_INFO:
                    // Success and info events share the Info level, and every level records the
                    // error code.
                    logger.Info(String.Format("{0}: {1}. Error code: {2}", EventType, EventDescription, ErrorCode));
                    return;
                case DIFXAPI_LOG.DIFXAPI_WARNING:
                    logger.Warn(String.Format("{0}: {1}. Error code: {2}", EventType, EventDescription, ErrorCode));
                    return;
                case DIFXAPI_LOG.DIFXAPI_ERROR:
                    logger.Error(String.Format("{0}: {1}. Error code: {2}", EventType, EventDescription, ErrorCode));
                    return;
            }
        }
        #endregion

        #region Uininstall driver
        // Uninstalls the driver package described by the given INF file path
        // and reports whether a reboot is needed
        [SecurityCritical]
        [HandleProcessCorruptedStateExceptions]
        public static long DriverPackageUninstall([MarshalAs(UnmanagedType.LPTStr)] string DriverPackageInfPath, int Flags, IntPtr pInstallerInfo, out bool pNeedReboot)
        {
            return DriverPackageUninstallNative(DriverPackageInfPath, Flags, pInstallerInfo, out pNeedReboot);
        }

        [DllImport("DIFxAPI.dll", CharSet = CharSet.Auto, EntryPoint = "DriverPackageUninstall")]
        private static extern uint DriverPackageUninstallNative([MarshalAs(UnmanagedType.LPTStr)] string DriverPackageInfPath, int Flags, IntPtr pInstallerInfo, out bool pNeedReboot);


        #endregion

    }
}
