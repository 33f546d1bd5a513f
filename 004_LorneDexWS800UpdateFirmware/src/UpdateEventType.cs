namespace LorneDex.WS800.UpdateFirmware
{
    /// <summary>
    /// Progress events raised during an update. The early values are single bits, while the Mondo
    /// values count up from 0x1001 and overlap those bits.
    /// </summary>
    public enum UpdateEventType
    {
        /// <summary>
        /// LoadFirmware is 0, so it cannot be tested as a flag.
        /// </summary>
        LoadFirmware = 0,
        SendInitCommand = 0x00000002,
        SendStartPacket = 0x00000004,
        SendInitPacket = 0x00000008,
        SendImagePacket = 0x00000010,
        SendStopPacket = 0x00000020,
        Done = 0x00000040,
        Error = 0x00000080,
        Timedout = 0x00000100,
        LoadFirmwareDone = 0x00000200,                
        SendImagePacketDone = 0x00000400,
        Start = 0x00000800,
        Canceled = 0x00001000,
        MondoUpdateMasterDone = 0x00001001,
        MondoUpdateMasterFailed = 0x00001002,
        MondoSendImageToSlave = 0x00001003,
        MondoSendImageToSlaveFailed = 0x00001004,
        MondoSendImageToSlaveDone = 0x00001005,
        MondoUpdateFirmwareStartOnDevice = 0x00001006,
        MondoUpdateFirmwareStartOnDeviceDone = 0x00001007,
        SlaveDoesNotExisted = 0x00001008,
        UpdateTime = 0x00001009,

        // The names the view models use for the same events (UpdateBootloaderVM, UpdateDecoderVM,
        // UpdateMondoVM); each is the value raised at that step.
        LOAD_FIRMWARE_INIT = LoadFirmware,
        LOAD_FIRMWARE_DONE = LoadFirmwareDone,
        HUB_PREPARE_PKG_DONE = SendInitCommand,
        START_PKG_DONE = SendStartPacket,
        INIT_PKG_DONE = SendInitPacket,
        IMAGE_PKG_DONE = SendImagePacket,
        IMAGE_VERIFY_DONE = SendImagePacketDone,
        STOP_PKG_DONE = SendStopPacket,
        FIRMWARE_UPDATE_DONE = Done,
        FIRMWARE_UPDATE_FAILED = Error,
        FIRMWARE_UPDATE_TIMED_OUT = Timedout,

        FileLoaded = LoadFirmwareDone,
        ProgrammingStart = SendInitCommand,
        Programming = SendImagePacket,
        ProgrammingSuccess = Done,
        Timeout = Timedout,
        Cancelled = Canceled,
        UpdateSetting = UpdateTime,

        MONDO_RX_TX_TIMESTAMP_DONE = Start,
        MONDO_RX_CUSTOM_DATA_DONE = SendStartPacket,
        MONDO_RX_PACKET_INFO_DONE = LoadFirmwareDone,
        MONDO_INIT = SendImagePacket,
        MONDO_RX_ERASE_FLASH_DONE = SendImagePacketDone,
        MONDO_RX_SEND_TO_MASTER_DONE = MondoUpdateMasterDone,
        MONDO_RX_SEND_TO_MASTER_FAILED = MondoUpdateMasterFailed,
        MONDO_RX_SEND_TO_SLAVE_PACKET = MondoSendImageToSlave,
        MONDO_RX_SEND_TO_SLAVE_FAILED = MondoSendImageToSlaveFailed,
        MONDO_RX_SEND_TO_SLAVE_DONE = MondoSendImageToSlaveDone,
        MONDO_RX_UPDATE_PACKAGE = MondoUpdateFirmwareStartOnDevice,
        MONDO_RX_TX_UPDATE_PACKAGE_SUCCESS = MondoUpdateFirmwareStartOnDeviceDone,
        MONDO_RX_TX_SKIPPED = SlaveDoesNotExisted,
        MONDO_FAILURE = Error,
        MONDO_SUCCESS = Done
    }
}
