namespace LorneDex.WS800.GUI.Utilities
{
    /// <summary>
    /// Which part of a Dialog20 system a hub upgrade targets (the type given to UpgradeHubVM).
    /// </summary>
    public static class Const
    {
        public const int MASTER = 0;
        public const int SLAVE = 1;
        public const int TRANSMITTER = 2;
    }
}
