/*
 * Three OLED modes numbered 0 to 2, with BrightIfAnyTxOnline as the default.
 */
namespace LorneDex.WS800.Model
{
    public enum OLEDModeEnum
    {
        BrightIfAnyTxOnline,
        BrightAtSyncing,
        AlwayBright
    }
}
