namespace LorneDex.WS800.Model.Threading
{
    /// <summary>
    /// Unknown is 0, so a packet that was never sent reads as Unknown.
    /// </summary>
    public enum PacketStatus
    {
        Unknown,
        Succeed,
        Timedout,
        Cancelled,
        Error
    }
}
