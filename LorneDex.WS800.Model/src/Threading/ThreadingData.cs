namespace LorneDex.WS800.Model.Threading
{
    /// <summary>
    /// What the background threads pass on: a command for or from a connection address, and
    /// optional extra data such as a link state or the "ConError" marker.
    /// </summary>
    public class ThreadingData
    {
        public Command.Command Command { get; set; }

        public string ConAddress { get; set; }

        public object Data { get; set; }
    }
}
