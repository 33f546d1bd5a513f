/*
 * Stages and outcomes raised through EventHandler while firmware is loaded, sent and started.
 */
namespace LorneDex.WS800.UpdateFirmware
{
    public enum UpdateEventType
    {
        /// <summary>
        /// LoadFirmware is 0, and the values up to Canceled are single bits.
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
        /// <summary>
        /// The Mondo values count up from 0x1001 and so share bits with Canceled (0x1000). They are
        /// distinct values, not bit flags that can be combined.
        /// </summary>
        MondoUpdateMasterDone = 0x00001001,
        MondoUpdateMasterFailed = 0x00001002,
        MondoSendImageToSlave = 0x00001003,
        MondoSendImageToSlaveFailed = 0x00001004,
        MondoSendImageToSlaveDone = 0x00001005,
        MondoUpdateFirmwareStartOnDevice = 0x00001006,
        MondoUpdateFirmwareStartOnDeviceDone = 0x00001007,
        SlaveDoesNotExisted = 0x00001008,
        UpdateTime = 0x00001009
    }
}
