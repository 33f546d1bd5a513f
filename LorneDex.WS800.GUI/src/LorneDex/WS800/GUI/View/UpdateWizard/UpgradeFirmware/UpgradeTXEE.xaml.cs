namespace LorneDex.WS800.GUI.View.UpdateWizard.UpgradeFirmware
{
	using System.Windows;
	using LorneDex.WS800.GUI.ViewModel.UpdateWizard.UpgradeFirmware;

	/// <summary>
	///     Interaction logic for UpgradeTXEE.xaml
	/// </summary>
	public partial class UpgradeTXEE : Window
	{
		/// <summary>
		/// The opener sets the view model as DataContext; WindowLoaded runs when the window is loaded.
		/// </summary>
		public UpgradeTXEE()
		{
			this.InitializeComponent();
			this.Loaded += (s, e) => (this.DataContext as UpgradeTXEEVM)?.WindowLoaded.Execute(this);
		}
	}
}
