namespace LorneDex.WS800.Model.TX
{
    /// <summary>
    /// What a WS800 transmitter reports about itself. Year and Month are the nibbles of its date
    /// code and the versions are already converted to numbers such as 5.1.
    /// </summary>
    public class TxInfoModel
    {
        public TxTypeEnum TxType { get; set; }

        public SerialModel SerialNumber { get; set; }

        public double TxHubVersion { get; set; }

        public double TxEEVersion { get; set; }

        public double TxRfVersion { get; set; }

        public double PCBVersion { get; set; }

        public int Year { get; set; }

        public int Month { get; set; }

        public byte Day { get; set; }

        public bool Compressed { get; set; }

        public bool Band { get; set; }

        public bool SwitchMode { get; set; }
    }
}
