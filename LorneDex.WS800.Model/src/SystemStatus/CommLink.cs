/*
 * Communication link state with implicit values 0 to 3 and Offline as the zero default. Each
 * member carries a Description key string.
 */
using System.ComponentModel;

namespace LorneDex.WS800.Model.SystemStatus
{
    public enum CommLink
    {
        [Description("LINK_STATUS_OFFLINE")]
        Offline,
        [Description("LINK_STATUS_OK")]
        LinkOk,
        [Description("LINK_STATUS_ERROR")]
        LinkError,
        [Description("LINK_STATUS_RECONNECTING")]
        LinkReconnect
    }
}
