/*
 * RF standby toggle with Disabled at 0 and Enabled at 1, each tagged with a Description key.
 */
using System.ComponentModel;

namespace LorneDex.WS800.Model.Slot
{
    public enum RFStandbyMode
    {
        [Description("RFSTANDBY_DISABLED")]
        Disabled = 0,
        [Description("RFSTANDBY_ENABLED")]
        Enabled = 1
    }
}
