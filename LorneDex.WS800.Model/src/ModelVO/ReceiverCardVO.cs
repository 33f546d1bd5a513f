namespace LorneDex.WS800.Model.ModelVO
{
    /// <summary>
    /// One receiver card. The string versions are for display; the *X members keep the raw
    /// values that are written back into the card's EEPROM image.
    /// </summary>
    public class ReceiverCardVO
    {
        public string FrFirmwareVersion { get; set; }

        public string Bootloader { get; set; }

        public string PCCVersion { get; set; }

        public string EeVersion { get; set; }

        public double PCCVersionX { get; set; }

        public SerialModel SerialNumberX { get; set; }

        public TotalHoursModel TotalHoursX { get; set; }

        public DateCodeModel DateCodeX { get; set; }

        public ModelCodeModel ModelX { get; set; }
    }
}
