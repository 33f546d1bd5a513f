/*
 * Receiver name view model for a Dialog10 window: naming logic stays in the base class, and
 * selecting a receiver only activates the first open Dialog10Window, which must exist.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace LorneDex.WS800.GUI.ViewModel.Settings.SetReceiverName
{
    public class SetDialog10ReceiverNameVM : SetReceiverNameVM
    {
        public SetDialog10ReceiverNameVM(ObservableCollection<Model.Receiver> receivers)
        : base(receivers)
        { }

        public override void SetCurrentReceiver(Model.Receiver receiver)
        {
            //setting focus on the parent window
            System.Windows.Application.Current.Windows.OfType<Dialog10Window>().First()
                .Activate();
        }
    }
}
