/*
 * Two signal assignments with implicit values: LogicMute 0 and LowBattery 1.
 */
namespace LorneDex.WS800.Model.GPIO
{
    public enum SignalAssignmentEnum
    {
        LogicMute,
        LowBattery,
    }
}
