namespace LorneDex.WS800.Model
{
    /// <summary>
    /// OLED dimming setting: the mode and the delay before the display dims.
    /// </summary>
    public class OLEDModel
    {
        public int DimAfter { get; set; }

        public OLEDModeEnum OledMode { get; set; }
    }
}
