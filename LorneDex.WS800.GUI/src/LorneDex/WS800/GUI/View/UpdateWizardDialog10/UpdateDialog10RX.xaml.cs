namespace LorneDex.WS800.GUI.View.UpdateWizardDialog10
{
	using System.Windows;
	using LorneDex.WS800.GUI.ViewModel.UpdateWizardRenlato;

	/// <summary>
	///     Interaction logic for UpdateDialog10RX.xaml
	/// </summary>
	public partial class UpdateDialog10RX : Window
	{
		/// <summary>
		/// The opener sets the wizard view model as DataContext; the versions are read when the window is loaded.
		/// </summary>
		public UpdateDialog10RX()
		{
			this.InitializeComponent();
			this.Loaded += (s, e) => (this.DataContext as UpdateRenlatoRXVM)?.WindowLoaded.Execute(this);
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
	}
}
