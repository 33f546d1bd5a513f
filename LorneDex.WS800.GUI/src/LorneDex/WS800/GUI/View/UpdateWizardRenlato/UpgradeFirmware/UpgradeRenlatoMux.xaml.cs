namespace LorneDex.WS800.GUI.View.UpdateWizardRenlato.UpgradeFirmware
{
	using System.Windows;
	using LorneDex.WS800.GUI.ViewModel.UpdateWizardRenlato.UpgradeFirmware;

	/// <summary>
	///     Interaction logic for UpgradeRenlatoMux.xaml
	/// </summary>
	public partial class UpgradeRenlatoMux : Window
	{
		/// <summary>
		/// The opener sets an UpgradeRenlatoMuxVM as DataContext; it finds the port when the window is loaded.
		/// </summary>
		public UpgradeRenlatoMux()
		{
			this.InitializeComponent();
			this.Loaded += (s, e) => (this.DataContext as UpgradeRenlatoMuxVM)?.WindowLoaded.Execute(this);
		}
	}
}
