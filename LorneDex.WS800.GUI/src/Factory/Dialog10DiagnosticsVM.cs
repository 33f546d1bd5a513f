using System.Windows;
using LorneDex.WS800.Model;

namespace LorneDex.WS800.GUI.ViewModel.Factory
{
    /// <summary>
    /// Factory diagnostics of a Dialog10 receiver: the Dialog20 tests on its one slot.
    /// </summary>
    class Dialog10DiagnosticsVM : RenlatoDiagnosticsVM
    {
        public Dialog10DiagnosticsVM(Window current, Receiver currentRX) : base(current, currentRX)
        {
        }

        /// <summary>
        /// A Dialog10 receiver has one slot, so only slot 1 is read.
        /// </summary>
        protected override void SetSlotPerTypeReceiver(Receiver currentRX)
        {
            Slot1Per.Current = currentRX.Slots[0].Ber;
        }

        protected override void ResetTimeRenlato(Receiver currentRX)
        {
            Slot1Time.AvgTime = 0;
            Slot1Time.Current = 0;
        }
    }
}
