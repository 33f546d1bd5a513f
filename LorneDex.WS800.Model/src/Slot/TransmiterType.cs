/*
 * Transmitter kinds with explicit values 0 to 3, Boundary first. TxTypeEnum numbers the same kinds
 * differently and adds Unknown at 0, so a plain cast between the two changes the kind.
 */
using System.ComponentModel;

namespace LorneDex.WS800.Model.Slot
{
    public enum TransmiterType
    {
        [Description("TRANSMITTER_BOUNDARY")]
        Boundary = 0,
        [Description("TRANSMITTER_BODYPACK")]
        Bodypack = 1,
        [Description("TRANSMITTER_HANDHELD")]
        HandHeld = 2,
        [Description("TRANSMITTER_PODIUM")]
        Podium = 3
    }
}
