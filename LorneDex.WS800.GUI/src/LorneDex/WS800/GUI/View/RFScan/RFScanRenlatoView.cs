namespace LorneDex.WS800.GUI.View.RFScan
{
	using System.Windows;

	/// <summary>
	///     The Dialog20 and Dialog10 RF scan window as the main windows check for it: the window they
	///     open, RFScanRenlatoViewNew, derives from it, so the check finds an open scan window.
	/// </summary>
	public class RFScanRenlatoView : Window
	{
	}
}
