/*
 * OLED dimming view model for a Dialog10 window: the dimming logic stays in the base class, and
 * selecting a receiver only activates the first open Dialog10Window, which must exist.
 */
using System.Linq;

namespace LorneDex.WS800.GUI.ViewModel.Settings.OLEDDimming
{
    public class Dialog10ReceiverOLEDDimmingVM : ReceiverOLEDDimmingVM
    {
        public Dialog10ReceiverOLEDDimmingVM(LorneDex.WS800.Model.Receiver receiver)
            : base(receiver)
        { }//ctor

        public override void SetCurrentReceiver(Model.Receiver receiver)
        {
            //setting focus on the parent window
            System.Windows.Application.Current.Windows.OfType<Dialog10Window>().First()
                .Activate();
        }
    }//Dialog10ReceiverOLEDDimmingVM
}
