namespace LorneDex.WS800.GUI.View.Factory
{
	using System.Windows;

	/// <summary>
	///     Interaction logic for RenlatoDiagnostisc.xaml
	/// </summary>
	public partial class RenlatoDiagnostisc : Window
	{
		/// <summary>
		/// The opener sets the diagnostics view model as DataContext; the tabs drive its tests.
		/// </summary>
		public RenlatoDiagnostisc()
		{
			this.InitializeComponent();
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
	}
}
