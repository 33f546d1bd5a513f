namespace LorneDex.WS800.Model.Slot
{
    /// <summary>
    /// The transmitter battery: remaining run time, charge level and battery type.
    /// </summary>
    public class BatteryModel
    {
        public BatteryModel()
        {
        }

        public BatteryModel(int runTimeHour, int level, BatteryType type)
        {
            RunTimeHour = runTimeHour;
            Level = level;
            BatteryType = type;
        }

        public int RunTimeHour { get; set; }

        public int Level { get; set; }

        public BatteryType BatteryType { get; set; }
    }
}
