/*
 * Transmitter type with Unknown at 0 as the default, and the other kinds following as 1 to 4.
 */
namespace LorneDex.WS800.Model.TX
{
    public enum TxTypeEnum
    {
        Unknown,
        Bodypack,
        HandHeld,
        Podium,
        Boundary
    }
}
