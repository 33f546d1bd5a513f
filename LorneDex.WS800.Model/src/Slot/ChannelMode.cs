/*
 * Channel mode values are 16 and 32, so the zero default matches no member.
 */
using System.ComponentModel;

namespace LorneDex.WS800.Model.Slot
{
    public enum ChannelMode
    {
        [Description("CHANNELMODE_STAGE")]
        Stage = 16,
        [Description("BATTERYTYPE_CONF")]
        Conference = 32
    }
}
