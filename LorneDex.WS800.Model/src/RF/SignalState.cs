/*
 * RF signal condition with Normal at 0, then Overload at 1 and Interference at 2.
 */
namespace LorneDex.WS800.Model.RF
{
    public enum SignalState
    {
        Normal,
        Overload,
        Interference
    }
}
