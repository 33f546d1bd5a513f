/*
 * Transmitter button modes where only ToggleOnOff is explicit at 0, so PushToTalk is 1 and
 * PushToMute is 2.
 */
using System.ComponentModel;

namespace LorneDex.WS800.Model.Slot
{
    public enum TxButtonMode
    {
        [Description("TXBTN_TOGGLE")]
        ToggleOnOff = 0,
        [Description("TXBTN_PUSHTOTALK")]
        PushToTalk,
        [Description("TXBTN_PUSHTOMUTE")]
        PushToMute
    }
}
