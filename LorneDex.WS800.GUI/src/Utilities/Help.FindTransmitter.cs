using System.Windows;
using LorneDex.WS800.GUI.View.Connection;
using LorneDex.WS800.GUI.ViewModel.Connection;

namespace LorneDex.WS800.GUI.Utilities
{
    /// <summary>
    /// The search for a transmitter on the serial ports, in its own window; results as in
    /// Help.Find.cs.
    /// </summary>
    public static partial class Help
    {
        /// <summary>
        /// Any transmitter; the Dialog20 transmitter port is reported as "Renlato".
        /// </summary>
        public static string FindTransmitter(Window owner)
        {
            return FindTransmitter(owner, null);
        }

        /// <summary>
        /// Only the Dialog20 transmitter port, reported as "Renlato".
        /// </summary>
        public static string FindRenlatoTransmitter(Window owner)
        {
            return FindTransmitter(owner, false);
        }

        private static string FindTransmitter(Window owner, bool? findMode)
        {
            var view = new ConnectToTX { Owner = owner };
            var vm = new ConnectToTXVM(view, 30, findMode)
            {
                Tilte = GetUIString("CONNECT_TX_TITLE"),
                Instruction = GetUIString("CONNECT_TX_INSTRUCTION"),
                CommandName = GetUIString("COMMON_BTN_CANCEL")
            };
            view.DataContext = vm;
            view.ShowDialog();
            return vm.TXPort;
        }
    }
}
