/*
 * Two headphone mode values, where HeadphoneMode is 0 and so the default.
 */
namespace LorneDex.WS800.Model
{
    public enum HeadphoneModeEnum
    {
        HeadphoneMode,
        BalancedMode
    }
}
