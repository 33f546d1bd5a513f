/*
 * Battery type selection with explicit values NIMH 0 and Alkaline 1.
 */
using System.ComponentModel;

namespace LorneDex.WS800.Model.Slot
{
    public enum BatteryType
    {
        [Description("BATTERYTYPE_NIMH")]
        NIMH = 0,
        [Description("BATTERYTYPE_ALK")]
        Alkaline = 1
    }
}
