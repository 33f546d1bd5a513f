/*
 * Declares each WS800 receiver command byte once, as a named static instance, so a frame's id can
 * be compared and logged by name. Each call to the private constructor records its name in the
 * base's name table. That table is static in the generic base, so each id class keeps its own:
 * 0x0A logs as ReadGpioConfig here but as FlashHub for RenlatoTXCommandType. The public
 * constructor wraps a byte read from a frame. That instance equals the declared one with the same
 * byte, but an instance of another id class with the same byte does not.
 */
namespace LorneDex.WS800.Model.Command
{
    /// <summary>
    /// WS800 receiver command ids. CommandType and RenlatoCommandType share one numbering: a command
    /// with the same name has the same byte in both (ReadStatus is 0x01), and 0x04 is the Dialog
    /// Mute, so it is unused here. WS800-only commands run from 0x1B, Renlato-only ones from 0x3C.
    /// </summary>
    public class CommandType : CommandTypeBase<CommandType>
    {
        /// <summary>
        /// Equal only to another CommandType carrying 0x01. RenlatoCommandType.ReadStatus has the
        /// same byte but a different class, so Equals and CommandComparer keep them apart, while
        /// Command.Matched compares bytes alone and pairs them.
        /// </summary>
        public static readonly CommandType ReadStatus = new CommandType(0x01, nameof(ReadStatus));
        public static readonly CommandType GetInit = new CommandType(0x02, nameof(GetInit));
        public static readonly CommandType GetRcvrName = new CommandType(0x03, nameof(GetRcvrName));
        public static readonly CommandType GetNames = new CommandType(0x05, nameof(GetNames));
        public static readonly CommandType GetPresetNames = new CommandType(0x06, nameof(GetPresetNames));
        public static readonly CommandType GetTxNames = new CommandType(0x07, nameof(GetTxNames));
        public static readonly CommandType GetTourMode = new CommandType(0x08, nameof(GetTourMode));
        public static readonly CommandType SetTourMode = new CommandType(0x09, nameof(SetTourMode));
        /// <summary>
        /// Logged as ReadGpioConfig, while the Renlato id with this byte is logged as
        /// ReadGPIOConfig, so the logged names of shared commands can differ in case between the
        /// two classes (likewise SendCs and SendCS, FlashFpga and FLASHFPGA).
        /// </summary>
        public static readonly CommandType ReadGpioConfig = new CommandType(0x0A, nameof(ReadGpioConfig));
        public static readonly CommandType SetGpioConfig = new CommandType(0x0B, nameof(SetGpioConfig));
        public static readonly CommandType LoadPreset = new CommandType(0x0C, nameof(LoadPreset));
        public static readonly CommandType SavePreset = new CommandType(0x0D, nameof(SavePreset));
        public static readonly CommandType GetSync = new CommandType(0x0E, nameof(GetSync));
        public static readonly CommandType ScanChannel = new CommandType(0x0F, nameof(ScanChannel));
        public static readonly CommandType SetRcvrName = new CommandType(0x10, nameof(SetRcvrName));
        public static readonly CommandType GetAesKey = new CommandType(0x11, nameof(GetAesKey));
        public static readonly CommandType SetAesKey = new CommandType(0x12, nameof(SetAesKey));
        public static readonly CommandType SetOledTimer = new CommandType(0x13, nameof(SetOledTimer));
        public static readonly CommandType GetTemp = new CommandType(0x14, nameof(GetTemp));
        public static readonly CommandType FactoryReset = new CommandType(0x15, nameof(FactoryReset));
        public static readonly CommandType FlashHub = new CommandType(0x16, nameof(FlashHub));
        public static readonly CommandType FlashData = new CommandType(0x17, nameof(FlashData));
        public static readonly CommandType GetFlashBlock = new CommandType(0x18, nameof(GetFlashBlock));
        public static readonly CommandType SendCs = new CommandType(0x19, nameof(SendCs));
        public static readonly CommandType FlashFpga = new CommandType(0x1A, nameof(FlashFpga));
        /// <summary>
        /// RenlatoCommandType has no name recorded for this byte or any byte up to 0x3B, so a
        /// RenlatoCommandType built from 0x1B is logged as hex even though this class names it.
        /// </summary>
        public static readonly CommandType GetEnet = new CommandType(0x1B, nameof(GetEnet));
        public static readonly CommandType SendRxInfo = new CommandType(0x1C, nameof(SendRxInfo));
        public static readonly CommandType SetChannel = new CommandType(0x1D, nameof(SetChannel));
        public static readonly CommandType SetName = new CommandType(0x1E, nameof(SetName));
        public static readonly CommandType SetTxGain = new CommandType(0x1F, nameof(SetTxGain));
        public static readonly CommandType SetTelem = new CommandType(0x20, nameof(SetTelem));
        public static readonly CommandType SetMainMute = new CommandType(0x21, nameof(SetMainMute));
        public static readonly CommandType HpMute = new CommandType(0x22, nameof(HpMute));
        public static readonly CommandType SetMainVolume = new CommandType(0x23, nameof(SetMainVolume));
        public static readonly CommandType SetHpVolume = new CommandType(0x24, nameof(SetHpVolume));
        public static readonly CommandType SaveGPIOPreset = new CommandType(0x25, nameof(SaveGPIOPreset));
        public static readonly CommandType LoadGpioConfig = new CommandType(0x26, nameof(LoadGpioConfig));
        public static readonly CommandType DecoderCheckSum = new CommandType(0x27, nameof(DecoderCheckSum));
        public static readonly CommandType GetScanChannel = new CommandType(0x28, nameof(GetScanChannel));
        public static readonly CommandType DivControl = new CommandType(0x29, nameof(DivControl));
        public static readonly CommandType SetPhantom = new CommandType(0x2A, nameof(SetPhantom));
        public static readonly CommandType HpMode = new CommandType(0x2B, nameof(HpMode));
        public static readonly CommandType SetI2Mode = new CommandType(0x2C, nameof(SetI2Mode));
        public static readonly CommandType GetAtten = new CommandType(0x2D, nameof(GetAtten));
        public static readonly CommandType SetAtten = new CommandType(0x2E, nameof(SetAtten));
        public static readonly CommandType SetBand = new CommandType(0x2F, nameof(SetBand));
        public static readonly CommandType SetEnet = new CommandType(0x30, nameof(SetEnet));
        public static readonly CommandType SendTxInfo = new CommandType(0x31, nameof(SendTxInfo));
        public static readonly CommandType FlashReceiver = new CommandType(0x32, nameof(FlashReceiver));
        public static readonly CommandType TestData = new CommandType(0x33, nameof(TestData));
        public static readonly CommandType DecoderFlashStart = new CommandType(0x34, nameof(DecoderFlashStart));
        public static readonly CommandType DecoderBlockRequest = new CommandType(0x35, nameof(DecoderBlockRequest));
        public static readonly CommandType DecoderBlockCheckSum = new CommandType(0x36, nameof(DecoderBlockCheckSum));
        public static readonly CommandType DecoderSuccess = new CommandType(0x37, nameof(DecoderSuccess));
        public static readonly CommandType RxEeInit = new CommandType(0x38, nameof(RxEeInit));
        public static readonly CommandType RxEeProg = new CommandType(0x39, nameof(RxEeProg));
        public static readonly CommandType RxEeDone = new CommandType(0x3A, nameof(RxEeDone));
        /// <summary>
        /// Last WS800 id. A CommandType built from 0x3C or higher, or from 0x04, finds no recorded
        /// name and is logged as hex, for example 0x3C.
        /// </summary>
        public static readonly CommandType RxEeReady = new CommandType(0x3B, nameof(RxEeReady));

        /// <summary>
        /// Builds the id for a byte read from a frame and records no name. It prints the declared
        /// name when one exists for its byte, hex otherwise, and it equals the declared field with
        /// that byte.
        /// </summary>
        public CommandType(byte value) : base(value)
        {
        }

        /// <summary>
        /// Records the name under the byte. A second declaration with the same byte would replace
        /// the name the first one is logged under.
        /// </summary>
        private CommandType(byte value, string name) : base(value, name)
        {
        }
    }
}
