/*
 * Declares the Renlato receiver command bytes as named static instances, in a name table kept
 * apart from CommandType's, so a byte is logged under this class's spelling. Bytes 0x01 to 0x1A
 * repeat CommandType's values under partly different capitalisation; 0x04 is named only here, and
 * nothing is declared from 0x1B to 0x3B. Equality needs the same class and byte, so a
 * RenlatoCommandType and a CommandType with one byte are never equal, though Command.Matched pairs
 * them by byte.
 */
namespace LorneDex.WS800.Model.Command
{
    /// <summary>
    /// Dialog20/Dialog10 ("Renlato") receiver command ids, numbered together with CommandType:
    /// ReadStatus is 0x01 and Mute 0x04 as in the device's test frames, commands named as in
    /// CommandType share its byte, and Renlato-only commands run from 0x3C.
    /// </summary>
    public class RenlatoCommandType : CommandTypeBase<RenlatoCommandType>
    {
        /// <summary>
        /// Equal to a RenlatoCommandType built from 0x01 but not to CommandType.ReadStatus, so a
        /// collection keyed with CommandComparer holds the two as separate entries.
        /// </summary>
        public static readonly RenlatoCommandType ReadStatus = new RenlatoCommandType(0x01, nameof(ReadStatus));
        public static readonly RenlatoCommandType GetInit = new RenlatoCommandType(0x02, nameof(GetInit));
        public static readonly RenlatoCommandType GetRcvrName = new RenlatoCommandType(0x03, nameof(GetRcvrName));
        /// <summary>
        /// Only this class names 0x04: a RenlatoCommandType built from 0x04 prints Mute, while a
        /// CommandType built from it prints 0x04.
        /// </summary>
        public static readonly RenlatoCommandType Mute = new RenlatoCommandType(0x04, nameof(Mute));
        public static readonly RenlatoCommandType GetNames = new RenlatoCommandType(0x05, nameof(GetNames));
        public static readonly RenlatoCommandType GetPresetNames = new RenlatoCommandType(0x06, nameof(GetPresetNames));
        /// <summary>
        /// Spelled GetTXNames here and GetTxNames in CommandType, both 0x07, so the name logged
        /// depends on which class the id was built as.
        /// </summary>
        public static readonly RenlatoCommandType GetTXNames = new RenlatoCommandType(0x07, nameof(GetTXNames));
        public static readonly RenlatoCommandType GetTourMode = new RenlatoCommandType(0x08, nameof(GetTourMode));
        public static readonly RenlatoCommandType SetTourMode = new RenlatoCommandType(0x09, nameof(SetTourMode));
        public static readonly RenlatoCommandType ReadGPIOConfig = new RenlatoCommandType(0x0A, nameof(ReadGPIOConfig));
        public static readonly RenlatoCommandType SetGPIOConfig = new RenlatoCommandType(0x0B, nameof(SetGPIOConfig));
        public static readonly RenlatoCommandType LoadPreset = new RenlatoCommandType(0x0C, nameof(LoadPreset));
        public static readonly RenlatoCommandType SavePreset = new RenlatoCommandType(0x0D, nameof(SavePreset));
        public static readonly RenlatoCommandType GetSync = new RenlatoCommandType(0x0E, nameof(GetSync));
        public static readonly RenlatoCommandType ScanChannel = new RenlatoCommandType(0x0F, nameof(ScanChannel));
        public static readonly RenlatoCommandType SetRcvrName = new RenlatoCommandType(0x10, nameof(SetRcvrName));
        public static readonly RenlatoCommandType GetAESKey = new RenlatoCommandType(0x11, nameof(GetAESKey));
        public static readonly RenlatoCommandType SetAESKey = new RenlatoCommandType(0x12, nameof(SetAESKey));
        public static readonly RenlatoCommandType SetOLEDTimer = new RenlatoCommandType(0x13, nameof(SetOLEDTimer));
        public static readonly RenlatoCommandType GetTemp = new RenlatoCommandType(0x14, nameof(GetTemp));
        public static readonly RenlatoCommandType FactoryReset = new RenlatoCommandType(0x15, nameof(FactoryReset));
        public static readonly RenlatoCommandType FlashHub = new RenlatoCommandType(0x16, nameof(FlashHub));
        public static readonly RenlatoCommandType FlashData = new RenlatoCommandType(0x17, nameof(FlashData));
        public static readonly RenlatoCommandType GetFlashBlock = new RenlatoCommandType(0x18, nameof(GetFlashBlock));
        public static readonly RenlatoCommandType SendCS = new RenlatoCommandType(0x19, nameof(SendCS));
        /// <summary>
        /// Last id shared with CommandType, which names 0x1A FlashFpga.
        /// </summary>
        public static readonly RenlatoCommandType FLASHFPGA = new RenlatoCommandType(0x1A, nameof(FLASHFPGA));
        /// <summary>
        /// First Renlato-only id. A parsed RenlatoCommandType from 0x1B to 0x3B has no name here
        /// and prints as hex, for example 0x1D, although CommandType names that byte.
        /// </summary>
        public static readonly RenlatoCommandType SetTXName = new RenlatoCommandType(0x3C, nameof(SetTXName));
        public static readonly RenlatoCommandType SetTXParams = new RenlatoCommandType(0x3D, nameof(SetTXParams));
        public static readonly RenlatoCommandType GetRedundancy = new RenlatoCommandType(0x3E, nameof(GetRedundancy));
        public static readonly RenlatoCommandType BootloaderVersion = new RenlatoCommandType(0x3F, nameof(BootloaderVersion));
        public static readonly RenlatoCommandType GetMondoVersion = new RenlatoCommandType(0x40, nameof(GetMondoVersion));
        public static readonly RenlatoCommandType GetRXCount = new RenlatoCommandType(0x41, nameof(GetRXCount));
        public static readonly RenlatoCommandType SetVolume = new RenlatoCommandType(0x42, nameof(SetVolume));
        public static readonly RenlatoCommandType GetRSSI = new RenlatoCommandType(0x43, nameof(GetRSSI));
        public static readonly RenlatoCommandType StopScan = new RenlatoCommandType(0x44, nameof(StopScan));
        public static readonly RenlatoCommandType OLEDTest = new RenlatoCommandType(0x45, nameof(OLEDTest));
        public static readonly RenlatoCommandType GPIOTest = new RenlatoCommandType(0x46, nameof(GPIOTest));
        public static readonly RenlatoCommandType PLinkTest = new RenlatoCommandType(0x47, nameof(PLinkTest));
        public static readonly RenlatoCommandType TestMode = new RenlatoCommandType(0x48, nameof(TestMode));
        public static readonly RenlatoCommandType SetRedundancy = new RenlatoCommandType(0x49, nameof(SetRedundancy));
        public static readonly RenlatoCommandType GetTXInfo = new RenlatoCommandType(0x4A, nameof(GetTXInfo));
        public static readonly RenlatoCommandType GetStRev = new RenlatoCommandType(0x4B, nameof(GetStRev));
        public static readonly RenlatoCommandType SetSN = new RenlatoCommandType(0x4C, nameof(SetSN));
        public static readonly RenlatoCommandType SetPLinkAddress = new RenlatoCommandType(0x4D, nameof(SetPLinkAddress));
        public static readonly RenlatoCommandType FlashHubSlave = new RenlatoCommandType(0x4E, nameof(FlashHubSlave));
        public static readonly RenlatoCommandType SendMondoStart = new RenlatoCommandType(0x4F, nameof(SendMondoStart));
        public static readonly RenlatoCommandType SendMondoData1 = new RenlatoCommandType(0x50, nameof(SendMondoData1));
        public static readonly RenlatoCommandType SendMondoData2 = new RenlatoCommandType(0x51, nameof(SendMondoData2));
        /// <summary>
        /// Highest id declared here. A byte above 0x52 built with the public constructor prints as
        /// hex, such as 0x53.
        /// </summary>
        public static readonly RenlatoCommandType GetMondoStatus = new RenlatoCommandType(0x52, nameof(GetMondoStatus));

        /// <summary>
        /// Wraps a byte from a received frame. It equals the declared field with that byte and
        /// prints that field's name through the shared table.
        /// </summary>
        public RenlatoCommandType(byte value) : base(value)
        {
        }

        /// <summary>
        /// Stores the name under the byte in this class's table only. The table is keyed by byte,
        /// so a repeated byte would replace the earlier name.
        /// </summary>
        private RenlatoCommandType(byte value, string name) : base(value, name)
        {
        }
    }
}
