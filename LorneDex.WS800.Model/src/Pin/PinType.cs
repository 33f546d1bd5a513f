/*
 * Four pin types, INPUT through TX, with implicit values 0 to 3.
 */
namespace LorneDex.WS800.Model.Pin
{
    public enum PinType
    {
        INPUT,
        OUTPUT,
        RX,
        TX
    }
}
