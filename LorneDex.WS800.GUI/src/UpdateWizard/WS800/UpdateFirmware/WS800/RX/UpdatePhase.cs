/*
 * Declares three ordered update stages: Initiate, FirstPhase and SecondPhase.
 */
namespace LorneDex.WS800.GUI.ViewModel.UpdateWizard.WS800.UpdateFirmware.WS800.RX
{
    public enum UpdatePhase
    {
        Initiate, FirstPhase, SecondPhase
    }
}
