namespace LorneDex.WS800.GUI.View.UpdateWizard.UpgradeFirmware
{
	using System.Windows;
	using LorneDex.WS800.GUI.ViewModel.UpdateWizard.UpgradeFirmware;

	/// <summary>
	///     Interaction logic for UpgradeTXHub.xaml
	/// </summary>
	public partial class UpgradeTXHub : Window
	{
		/// <summary>
		/// The opener sets the view model as DataContext; WindowLoaded runs when the window is loaded.
		/// </summary>
		public UpgradeTXHub()
		{
			this.InitializeComponent();
			this.Loaded += (s, e) => (this.DataContext as UpgradeTXHubVM)?.WindowLoaded.Execute(this);
		}
	}
}
