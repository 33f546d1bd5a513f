/*
 * Mute mode with explicit values Hard 0 and Logic 1, declared in reverse order.
 */
using System.ComponentModel;

namespace LorneDex.WS800.Model.Slot
{
    public enum MuteModeEnum
    {
        [Description("MUTEMODE_LOGIC")]
        Logic = 1,
        [Description("MUTEMODE_HARD")]
        Hard = 0
    }
}
