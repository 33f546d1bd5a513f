/*
 * Two LED modes, where Normal is 0 and so the default for an unset field.
 */
namespace LorneDex.WS800.Model.ModelVO
{
    public enum LEDMode
    {
        Normal,
        GPIO
    }
}
