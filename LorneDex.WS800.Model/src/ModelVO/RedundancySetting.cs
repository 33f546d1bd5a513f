namespace LorneDex.WS800.Model.ModelVO
{
    /// <summary>
    /// The redundancy switch of a two-slot receiver and the LED mode of each slot.
    /// </summary>
    public class RedundancySetting
    {
        public bool Enabled { get; set; }

        public LEDMode Slot1LEDMode { get; set; }

        public LEDMode Slot2LEDMode { get; set; }
    }
}
