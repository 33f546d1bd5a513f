/*
 * Transmitter lock switch with Off at 0 and On at 1, each with a Description key.
 */
using System.ComponentModel;

namespace LorneDex.WS800.Model.Slot
{
    public enum TxLock
    {
        [Description("TXLOCK_OFF")]
        Off,
        [Description("TXLOCK_ON")]
        On
    }
}
