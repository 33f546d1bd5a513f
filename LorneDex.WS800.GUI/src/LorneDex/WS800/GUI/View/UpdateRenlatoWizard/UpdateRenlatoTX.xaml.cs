namespace LorneDex.WS800.GUI.View.UpdateRenlatoWizard
{
	using System.Windows;
	using LorneDex.WS800.GUI.ViewModel.UpdateWizardRenlato;

	/// <summary>
	///     Interaction logic for UpdateRenlatoTX.xaml
	/// </summary>
	public partial class UpdateRenlatoTX : Window
	{
		/// <summary>
		/// The opener sets an UpdateRenlatoTXVM as DataContext; the transmitter is read when the window is loaded.
		/// </summary>
		public UpdateRenlatoTX()
		{
			this.InitializeComponent();
			this.Loaded += (s, e) => (this.DataContext as UpdateRenlatoTXVM)?.WindowLoaded.Execute(this);
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
	}
}
