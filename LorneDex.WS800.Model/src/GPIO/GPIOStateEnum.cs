/*
 * Two GPIO levels: UNASSERTED is 0 and ASSERTED is 1.
 */
namespace LorneDex.WS800.Model.GPIO
{
    public enum GPIOStateEnum
    {
        UNASSERTED,
        ASSERTED
    }
}
