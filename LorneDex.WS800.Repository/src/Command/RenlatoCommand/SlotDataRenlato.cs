namespace LorneDex.WS800.Repository.Command.RenlatoCommand
{
    // The Dialog ReadStatus reply, as GetStatusAdapter reads it: 19 bytes. Bytes 0 to 17 are
    // interleaved, even bytes for slot 1 and odd bytes for slot 2; per slot k = 0..8: [0] RF
    // signal A, [1] RF signal B, [2] battery, [3] status bits, [4] audio, [5] BER, [6] channel,
    // [7] alert bits, [8] preamp gain. Byte 18 holds the shared option bits. Each code below is
    // the value of the Model enum member its case sets, where that is unique, so a transmitter
    // setting sent by SetTXParamsAdapter comes back unchanged.

    /// <summary>Body offsets of the RF signals and the option byte.</summary>
    public static class SlotDataRenlatoOffset
    {
        public const int RfSignalA = 0;
        public const int RfSignalCA = 1;
        public const int RfSignalB = 2;
        public const int RfSignalCB = 3;
        public const int Options = 18;
    }

    /// <summary>
    /// Bit masks: the option byte (headphone mute, auto scan, RF standby, channel mode), the
    /// per-slot status byte (TX status, power switch, RF power, low cut, diversity) and the
    /// per-slot alert byte (lock, then the shifted TX type, button, mute mode and mute fields).
    /// </summary>
    public static class SlotDataRenlatoOptionBit
    {
        public const int OptionHeadphoneMute = 0b00000001;
        public const int OptionAutoPollA = 0b00000010;
        public const int OptionAutoPollB = 0b00000100;
        public const int OptionStandbyModeA = 0b00001000;
        public const int OptionStandbyModeB = 0b00100000;
        public const int OptionLowLatency = 0b10000000;

        public const int OptionTXStatus = 0b00000011;
        public const int OptionTXPowerSwitchMode = 0b00001100;
        public const int OptionTxRfPower = 0b00110000;
        public const int OptionLowCut = 0b01000000;
        public const int OptionRFA = 0b10000000;

        public const int OptionAlertLockTxInput = 0b00000001;
        public const int OptionTXTypeByte = 0b00000111;
        public const int OptionButtonType = 0b00000011;
        public const int OptionMuteMode = 0b00000001;
        public const int OptionMuteStatus = 0b00000001;
    }

    /// <summary>Status bits 1-0.</summary>
    public static class SlotDataRenlatoOptionTxStatus
    {
        public const int None = 0;
        public const int Sync = 1;
        public const int Scanning = 2;
        public const int LockOk = 3;
    }

    /// <summary>Status bits 3-2 (PowerSwitchMode OnOff, OnMute, OnOn).</summary>
    public static class SlotDataRenlatoPowerSwitchMode
    {
        public const int Normal = 0;
        public const int MS = 1;
        public const int Battery = 2;
        public const int NA = 3;
    }

    /// <summary>Status bits 5-4 (TxRfPower mw1 to mw50).</summary>
    public static class SlotDataRenlatoTxRfPower
    {
        public const int Low = 0;
        public const int Medium = 1;
        public const int High = 2;
        public const int Ultra = 3;
    }

    /// <summary>Status bit 6.</summary>
    public static class SlotDataRenlatoLowCut
    {
        public const int Off = 0;
        public const int On = 1;
    }

    /// <summary>Status bit 7: RFA sets Diversity AntenaB (1), RFB sets AntenaA (0).</summary>
    public static class SlotDataRenlatoRFA
    {
        public const int RFB = 0;
        public const int RFA = 1;
    }

    /// <summary>Alert bit 0.</summary>
    public static class SlotDataRenlatoAlertLockTxInput
    {
        public const int Off = 0;
        public const int On = 1;
    }

    /// <summary>Alert bits 3-1: the transmitter model codes of GetTXInfoAdapter.TxModel.</summary>
    public static class SlotDataRenlatoAlertTxType
    {
        public const int Unknown = 0;
        public const int BP = 1;
        public const int HH = 2;
        public const int Podium = 3;
        public const int Boundery = 4;
    }

    /// <summary>Alert bits 5-4 (TxButtonMode ToggleOnOff, PushToTalk, PushToMute).</summary>
    public static class SlotDataRenlatoButtonType
    {
        public const int Toggle = 0;
        public const int Momentary = 1;
        public const int Normal = 2;
    }

    /// <summary>Alert bit 6 (MuteModeEnum Hard, Logic).</summary>
    public static class SlotDataRenlatoOptionMuteMode
    {
        public const int Instant = 0;
        public const int FadeOut = 1;
    }

    /// <summary>Alert bit 7, stored as the slot's main output mute.</summary>
    public static class SlotDataRenlatoOptionMuteStatus
    {
        public const int NotAVTxMuted = 0;
        public const int AVTxMuted = 1;
    }
}
