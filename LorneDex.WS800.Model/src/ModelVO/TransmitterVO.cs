namespace LorneDex.WS800.Model.ModelVO
{
    /// <summary>
    /// A transmitter as shown in the About window. A hub firmware of "0.0" means no transmitter.
    /// </summary>
    public class TransmitterVO
    {
        public string HubFirmwareVersion { get; set; }

        public string SerialNumber { get; set; }

        public string PCCVersion { get; set; }

        public string Model { get; set; }
    }
}
