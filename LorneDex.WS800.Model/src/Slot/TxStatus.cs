/*
 * Transmitter state with implicit values Off 0, On 1, Mute 2 and KeyMismatch 3. KeyMismatch's
 * Description key is TXSTATUS_KEY, not its full name.
 */
using System.ComponentModel;

namespace LorneDex.WS800.Model.Slot
{
    public enum TxStatus
    {
        [Description("TXSTATUS_OFF")]
        Off,
        [Description("TXSTATUS_ON")]
        On,
        [Description("TXSTATUS_MUTE")]
        Mute,
        [Description("TXSTATUS_KEY")]
        KeyMismatch
    }
}
