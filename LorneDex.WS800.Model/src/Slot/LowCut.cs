/*
 * Low cut switch with Off at 0 and On at 1, each with a Description key.
 */
using System.ComponentModel;

namespace LorneDex.WS800.Model.Slot
{
    public enum LowCut
    {
        [Description("LOWCUT_OFF")]
        Off,
        [Description("LOWCUT_ON")]
        On
    }
}
