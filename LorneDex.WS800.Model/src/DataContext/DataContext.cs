using System.Collections.Generic;
using ConnectionType = LorneDex.WS800.Model.SystemStatus.ConnectionType;

namespace LorneDex.WS800.Model.DataContext
{
    /// <summary>
    /// What the connection or offline-mode window hands to a receiver window: the link type, the
    /// receivers found, and for offline work the chosen receiver model.
    /// </summary>
    public class DataContext
    {
        public ConnectionType ConnectionType { get; set; }

        public ReceiverMode ReceiverModeSelectedOffline { get; set; }

        public List<Receiver> Receivers { get; set; }
    }
}
