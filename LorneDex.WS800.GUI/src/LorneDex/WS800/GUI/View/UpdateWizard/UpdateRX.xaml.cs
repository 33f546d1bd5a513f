namespace LorneDex.WS800.GUI.View.UpdateWizard
{
	using System.Windows;
	using LorneDex.WS800.GUI.ViewModel.UpdateWizard;

	/// <summary>
	///     Interaction logic for UpdateRX.xaml
	/// </summary>
	public partial class UpdateRX : Window
	{
		/// <summary>
		/// The opener sets an UpdateRXVM as DataContext; the versions are read when the window is loaded.
		/// </summary>
		public UpdateRX()
		{
			this.InitializeComponent();
			this.Loaded += (s, e) => (this.DataContext as UpdateRXVM)?.WindowLoaded.Execute(this);
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
	}
}
