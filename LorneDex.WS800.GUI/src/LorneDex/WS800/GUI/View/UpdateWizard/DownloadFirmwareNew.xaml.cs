namespace LorneDex.WS800.GUI.View.UpdateWizard
{
	using System.Windows;
	using LorneDex.WS800.GUI.ViewModel.Factory;

	/// <summary>
	///     Interaction logic for DownloadFirmwareNew.xaml
	/// </summary>
	public partial class DownloadFirmwareNew : Window
	{
		/// <summary>
		/// The caller sets no view model: the window makes its own GetBetaFWVM, which checks the server when the window is loaded.
		/// </summary>
		public DownloadFirmwareNew()
		{
			this.InitializeComponent();
			this.DataContext = new GetBetaFWVM();
			this.Loaded += (s, e) => ((GetBetaFWVM)this.DataContext).WindowLoaded.Execute(this);
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
	}
}
