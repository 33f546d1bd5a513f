using System.Windows;
using LorneDex.WS800.GUI.View.Connection;
using LorneDex.WS800.GUI.ViewModel.Connection;

namespace LorneDex.WS800.GUI.Utilities
{
    /// <summary>
    /// The search for a receiver on the serial ports, in its own window. The result: null
    /// when the user cancelled, "" when nothing answered in time, "Renlato" or "Dialog10" for a
    /// device of that family, otherwise the port name.
    /// </summary>
    public static partial class Help
    {
        /// <summary>
        /// findMode null: any receiver; true: only a WS800 receiver; false: only a Dialog20 or
        /// Dialog10 receiver.
        /// </summary>
        public static string FindReceiver(Window owner, int timeInMilisecond, bool? findMode = null)
        {
            var view = new ConnectToRX { Owner = owner };
            var vm = new ConnectToRXVM(view, timeInMilisecond, findMode)
            {
                Tilte = GetUIString("CONNECTION_FIND_RECEIVER"),
                Instruction = GetUIString("CONNECTION_START_FIND_CONNECT"),
                CommandName = GetUIString("COMMON_BTN_CANCEL")
            };
            view.DataContext = vm;
            view.ShowDialog();
            return vm.RXPort;
        }

        public static string FindWS800Receiver(Window owner, int timeInMilisecond)
        {
            return FindReceiver(owner, timeInMilisecond, true);
        }
    }
}
