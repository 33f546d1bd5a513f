namespace LorneDex.WS800.GUI.View.UpdateWizard.Dialog20.UpgradeFirmware
{
	using System.Windows;
	using LorneDex.WS800.GUI.ViewModel.UpdateWizard.Dialog20.UpdateFirmware;

	/// <summary>
	///     Interaction logic for UpdateMondo.xaml
	/// </summary>
	public partial class UpdateMondo : Window
	{
		/// <summary>
		/// The opener sets an UpdateMondoVM as DataContext; it is told when the window is loaded and closed.
		/// </summary>
		public UpdateMondo()
		{
			this.InitializeComponent();
			this.Loaded += (s, e) => (this.DataContext as UpdateMondoVM)?.WindowLoaded.Execute(this);
			this.Closed += (s, e) => (this.DataContext as UpdateMondoVM)?.WindowClosed.Execute(this);
		}
	}
}
