namespace LorneDex.WS800.GUI.View.UpdateWizardRenlato.UpgradeFirmware
{
	using System.Windows;
	using LorneDex.WS800.GUI.ViewModel.UpdateWizard.Dialog10;
	using LorneDex.WS800.GUI.ViewModel.UpdateWizardRenlato.UpgradeFirmware;

	/// <summary>
	///     Interaction logic for UpgradeHub.xaml
	/// </summary>
	public partial class UpgradeHub : Window
	{
		/// <summary>
		/// Dialog20/Dialog10 upgrade window; the opener sets an UpgradeHubVM (or D10UpgradeHubVM) or a RecoverDialog10STUSB.
		/// </summary>
		public UpgradeHub()
		{
			this.InitializeComponent();
			this.Loaded += (s, e) => ((this.DataContext as UpgradeHubVM)?.WindowLoaded ?? (this.DataContext as RecoverDialog10STUSB)?.WindowLoaded)?.Execute(this);
		}
	}
}
