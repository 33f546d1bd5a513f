namespace LorneDex.WS800.GUI.View.UpdateWizard
{
	using System.Windows;
	using LorneDex.WS800.GUI.ViewModel.UpdateWizard;

	/// <summary>
	///     Interaction logic for UpdateTX.xaml
	/// </summary>
	public partial class UpdateTX : Window
	{
		/// <summary>
		/// The opener sets UpdateTXVM.TXPort and an UpdateTXVM as DataContext; the versions are read when the window is loaded.
		/// </summary>
		public UpdateTX()
		{
			this.InitializeComponent();
			this.Loaded += (s, e) => (this.DataContext as UpdateTXVM)?.WindowLoaded.Execute(this);
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
	}
}
