namespace LorneDex.WS800.GUI.View.UpdateWizard.UpgradeFirmware
{
	using System.Windows;
	using LorneDex.WS800.GUI.ViewModel.UpdateWizard.UpgradeFirmware;

	/// <summary>
	///     Interaction logic for UpgradeTXFlash.xaml
	/// </summary>
	public partial class UpgradeTXFlash : Window
	{
		/// <summary>
		/// The opener sets the view model as DataContext; WindowLoaded runs when the window is loaded.
		/// </summary>
		public UpgradeTXFlash()
		{
			this.InitializeComponent();
			this.Loaded += (s, e) => (this.DataContext as UpgradeTXFlashVM)?.WindowLoaded.Execute(this);
		}
	}
}
