namespace LorneDex.WS800.Model.SystemStatus
{
    public class ReceiverSystemStatus
    {
        public CommLink CommLink { get; set; }

        public string Alert { get; set; }

        public ConnectionType Connection { get; set; }
    }
}
