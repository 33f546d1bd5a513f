namespace LorneDex.WS800.GUI.View.UpdateWizard
{
	using System.Windows;
	using LorneDex.WS800.GUI.ViewModel.Factory;

	/// <summary>
	///     Interaction logic for GetBetaFWNew.xaml
	/// </summary>
	public partial class GetBetaFWNew : Window
	{
		/// <summary>
		/// The opener sets a GetBetaFirmwareNewVM as DataContext; the download starts when the window is loaded.
		/// </summary>
		public GetBetaFWNew()
		{
			this.InitializeComponent();
			this.Loaded += (s, e) => (this.DataContext as GetBetaFirmwareNewVM)?.WindowLoaded.Execute(this);
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
	}
}
