namespace LorneDex.WS800.GUI.View.UpdateWizard.UpgradeFirmware
{
	using System.Windows;
	using LorneDex.WS800.GUI.ViewModel.UpdateWizard.UpgradeFirmware;

	/// <summary>
	///     Interaction logic for UpdateFirmwareProgress.xaml
	/// </summary>
	public partial class UpdateFirmwareProgress : Window
	{
		/// <summary>
		/// Progress window of the decoder and Dialog20 bootloader updates; the opener sets the view model.
		/// </summary>
		public UpdateFirmwareProgress()
		{
			this.InitializeComponent();
			this.Loaded += (s, e) => (this.DataContext as UpdateFirmwareProgressVM)?.WindowLoaded.Execute(this);
		}
	}
}
