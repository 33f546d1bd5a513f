namespace LorneDex.WS800.GUI.View.UpdateWizard.UpgradeFirmware
{
	using System.Windows;
	using LorneDex.WS800.GUI.ViewModel.UpdateWizard.UpgradeFirmware;

	/// <summary>
	///     Interaction logic for UpgradeRXFlash.xaml
	/// </summary>
	public partial class UpgradeRXFlash : Window
	{
		/// <summary>
		/// The opener sets the view model as DataContext; WindowLoaded runs when the window is loaded.
		/// </summary>
		public UpgradeRXFlash()
		{
			this.InitializeComponent();
			this.Loaded += (s, e) => ((this.DataContext as UpgradeRXFlashVM)?.WindowLoaded ?? (this.DataContext as UpgradeRXFlashSecondaryVM)?.WindowLoaded)?.Execute(this);
		}
	}
}
