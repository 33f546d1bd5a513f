namespace LorneDex.WS800.Model.Command
{
    /// <summary>
    /// Transmitter command ids. 0x06 is left free: UpgradeTXEEVM writes the raw frame FD 06 FE to
    /// end EE programming. RenlatoTXCommandType continues this numbering.
    /// </summary>
    public class TXCommandType : CommandTypeBase<TXCommandType>
    {
        public static readonly TXCommandType ReadAll = new TXCommandType(0x01, nameof(ReadAll));
        public static readonly TXCommandType TxPing = new TXCommandType(0x02, nameof(TxPing));
        public static readonly TXCommandType TxPingBack = new TXCommandType(0x03, nameof(TxPingBack));
        public static readonly TXCommandType EEProgInit = new TXCommandType(0x04, nameof(EEProgInit));
        public static readonly TXCommandType EEProg = new TXCommandType(0x05, nameof(EEProg));
        public static readonly TXCommandType TxEEReady = new TXCommandType(0x07, nameof(TxEEReady));
        public static readonly TXCommandType FlashTRX = new TXCommandType(0x08, nameof(FlashTRX));
        public static readonly TXCommandType FlashData = new TXCommandType(0x09, nameof(FlashData));

        public TXCommandType(byte value) : base(value)
        {
        }

        private TXCommandType(byte value, string name) : base(value, name)
        {
        }
    }
}
