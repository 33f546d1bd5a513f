/*
 * Gives a Dialog10 window the shared RF scan behaviour from the base class, overriding only window
 * activation so focus returns to the first open Dialog10Window, which must exist.
 */
using System.Linq;
using System.Windows;
using LorneDex.WS800.Model;

namespace LorneDex.WS800.GUI.ViewModel.RFScan
{
    class Dialog10RFScanVM : RFScanVM
    {
        public Dialog10RFScanVM
        (Receiver receiver, bool isOnlineMode)
            : base(receiver, isOnlineMode)
        {
        }//ctor

        protected override void ActivateCorrespondingWindow(Receiver receiver)
        {
            //setting focus on the parent window
            Application.Current.Windows.OfType<Dialog10Window>().First()
                .Activate();
        }//ActivateCorrespondingWindow
    }//Dialog10RFScanVM
}
