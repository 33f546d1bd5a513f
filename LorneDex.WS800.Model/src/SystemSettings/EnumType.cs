namespace LorneDex.WS800.Model.SystemSettings
{
    /// <summary>
    /// Enums of the system settings. AutoScanMode casts to and from Slot.AutoScan (0 or 1).
    /// </summary>
    public class EnumType
    {
        public enum AutoScanMode
        {
            Off = 0,
            On = 1
        }
    }
}
