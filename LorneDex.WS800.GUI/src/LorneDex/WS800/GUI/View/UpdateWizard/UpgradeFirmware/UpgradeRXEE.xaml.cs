namespace LorneDex.WS800.GUI.View.UpdateWizard.UpgradeFirmware
{
	using System.Windows;
	using LorneDex.WS800.GUI.ViewModel.UpdateWizard.UpgradeFirmware;

	/// <summary>
	///     Interaction logic for UpgradeRXEE.xaml
	/// </summary>
	public partial class UpgradeRXEE : Window
	{
		/// <summary>
		/// The opener sets the view model as DataContext; WindowLoaded runs when the window is loaded.
		/// </summary>
		public UpgradeRXEE()
		{
			this.InitializeComponent();
			this.Loaded += (s, e) => (this.DataContext as UpgradeRXEEVM)?.WindowLoaded.Execute(this);
		}
	}
}
