/*
 * Three band shift settings with implicit values: Normal 0, Low 1, High 2.
 */
namespace LorneDex.WS800.Model
{
    public enum BandShiftEnum
    {
        Normal,
        Low,
        High
    }
}
