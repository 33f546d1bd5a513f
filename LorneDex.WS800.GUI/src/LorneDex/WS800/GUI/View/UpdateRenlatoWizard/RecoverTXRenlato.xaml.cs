namespace LorneDex.WS800.GUI.View.UpdateRenlatoWizard
{
	using System.Windows;
	using LorneDex.WS800.GUI.Utilities;
	using LorneDex.WS800.GUI.View.UpdateWizardRenlato.UpgradeFirmware;
	using LorneDex.WS800.GUI.ViewModel.UpdateWizardRenlato.UpgradeFirmware;

	/// <summary>
	///     Interaction logic for RecoverTXRenlato.xaml
	/// </summary>
	public partial class RecoverTXRenlato : Window
	{
		/// <summary>
		/// Shown when no transmitter answers. The caller sets no view model: Recover flashes the Dialog20 transmitter found on its USB port.
		/// </summary>
		public RecoverTXRenlato()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// The recovery replaces this window: the transmitter upgrade is owned by this window's owner.
		/// </summary>
		private void Recover_Click(object sender, RoutedEventArgs e)
		{
			var view = new UpgradeHub { Owner = this.Owner };
			view.DataContext = new UpgradeHubVM(view, Const.TRANSMITTER, false);
			this.Close();
			view.ShowDialog();
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
	}
}
