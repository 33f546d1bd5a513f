/*
 * Alert view model that, when asked to switch receivers, brings the first open Dialog10Window to
 * the front.
 */
using System.Linq;
using LorneDex.WS800.Model;

namespace LorneDex.WS800.GUI.ViewModel.Alerts
{
    public class Dialog10AlertVM : AlertVM
    {
        public Dialog10AlertVM(Receiver receiver, bool isWS800 = true) : base(receiver, isWS800)
        {
        }

        public override void SetCurrentReceiver(Receiver receiver)
        {
            // First throws if no Dialog10Window is currently open.
            System.Windows.Application.Current.Windows.OfType<Dialog10Window>().First().Activate();

        }
    }
}
