namespace LorneDex.WS800.Model.Command
{
    /// <summary>
    /// One frame: FD, device, slot, id, body length, body, FE. Build, ToModel and ToCommand are
    /// extension methods in the Repository.
    /// </summary>
    public class Command
    {
        public ICommandType Id { get; set; }

        public int Device { get; set; }

        public int Slot { get; set; }

        public byte[] Body { get; set; } = new byte[0];

        /// <summary>
        /// Whole frame length: the body plus five header bytes and the end marker, so a ReadStatus
        /// reply with a 19-byte body is 25.
        /// </summary>
        public int Length => (Body?.Length ?? 0) + 6;

        /// <summary>
        /// A reply matches when it carries the same command byte, as the other reply checks in the
        /// Repository compare it (device and slot are not compared).
        /// </summary>
        public bool Matched(Command other)
        {
            return other?.Id != null && Id != null && other.Id.GetValue() == Id.GetValue();
        }
    }
}
