namespace LorneDex.WS800.GUI.View.Factory
{
	using System.Windows;
	using LorneDex.WS800.GUI.ViewModel.Factory;

	/// <summary>
	///     Interaction logic for Diagnostisc.xaml
	/// </summary>
	public partial class Diagnostisc : Window
	{
		/// <summary>
		/// Modeless WS800 diagnostics; the opener sets a DiagnostiscVM, whose statistics run from Loaded to Closed.
		/// </summary>
		public Diagnostisc()
		{
			this.InitializeComponent();
			this.Loaded += (s, e) => (this.DataContext as DiagnostiscVM)?.WindowLoaded.Execute(this);
			this.Closed += (s, e) => (this.DataContext as DiagnostiscVM)?.WindowClosed.Execute(this);
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
	}
}
