namespace LorneDex.WS800.GUI.View.RFScan
{
	using System.Windows;
	using LorneDex.WS800.GUI.ViewModel.RFScan;

	/// <summary>
	///     Interaction logic for RFScanRenlatoViewNew.xaml
	/// </summary>
	public partial class RFScanRenlatoViewNew : RFScanRenlatoView
	{
		/// <summary>
		/// The view model gets the window when it is loaded and stops the scan when it is closed.
		/// </summary>
		public RFScanRenlatoViewNew()
		{
			this.InitializeComponent();
			this.Loaded += (s, e) => (this.DataContext as RFScanVM)?.WindowLoaded.Execute(this);
			this.Closed += (s, e) => (this.DataContext as RFScanVM)?.WindowClosed.Execute(null);
		}
	}
}
