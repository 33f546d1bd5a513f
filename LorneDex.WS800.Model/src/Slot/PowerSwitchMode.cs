/*
 * Power switch modes 0 to 2, whose Description keys end in the matching number.
 */
using System.ComponentModel;

namespace LorneDex.WS800.Model.Slot
{
    public enum PowerSwitchMode
    {
        [Description("PWRSWITCHMODE_0")]
        OnOff = 0,
        [Description("PWRSWITCHMODE_1")]
        OnMute = 1,
        [Description("PWRSWITCHMODE_2")]
        OnOn = 2
    }
}
