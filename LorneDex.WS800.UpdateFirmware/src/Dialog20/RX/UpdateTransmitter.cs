/*
 * An internal class with only an empty constructor and no state.
 */
namespace LorneDex.WS800.UpdateFirmware.Dialog20.RX
{
    class UpdateTransmitter
    {
        public UpdateTransmitter()
        {

        }
    }
}
