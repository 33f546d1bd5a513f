namespace LorneDex.WS800.Model
{
    /// <summary>
    /// The underlying value is the number of slots, so (int)mode is the slot count. Dialog10 and
    /// Renlato (Dialog20) talk the Renlato protocol; Undefined is a WS800-protocol link with no
    /// receiver model.
    /// </summary>
    public enum ReceiverMode
    {
        Undefined = 0,
        Dialog10 = 1,
        Renlato = 2,
        WS840 = 4,
        WS880 = 8
    }
}
