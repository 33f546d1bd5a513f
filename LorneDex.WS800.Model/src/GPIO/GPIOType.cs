namespace LorneDex.WS800.Model.GPIO
{
    /// <summary>
    /// One GPIO pin. SlotAssignment counts slots from 0, as the receiver does.
    /// </summary>
    public class GPIOType
    {
        public bool Enabled { get; set; }

        public PinConfigEnum PinConfig { get; set; }

        public SignalAssignmentEnum SignalAssignment { get; set; }

        public int SlotAssignment { get; set; }

        public GPIOStateEnum GPIOState { get; set; }
    }
}
