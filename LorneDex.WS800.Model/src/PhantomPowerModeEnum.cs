/*
 * Phantom power switch where Off is 0, so it is the default value.
 */
namespace LorneDex.WS800.Model
{
    public enum PhantomPowerModeEnum
    {
        Off,
        On
    }
}
