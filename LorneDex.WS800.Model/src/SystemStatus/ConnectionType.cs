/*
 * Connection kind with Offline 0, Com 1 and Ethernet 2, each tagged with a Description key.
 */
using System.ComponentModel;

namespace LorneDex.WS800.Model.SystemStatus
{
    public enum ConnectionType
    {
        [Description("CONNECTION_OFFLINE")]
        Offline,
        [Description("CONNECTION_COM")]
        Com,
        [Description("CONNECTION_ETHERNET2")]
        Ethernet
    }
}
