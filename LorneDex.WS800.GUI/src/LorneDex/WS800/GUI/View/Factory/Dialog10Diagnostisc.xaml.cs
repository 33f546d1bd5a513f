namespace LorneDex.WS800.GUI.View.Factory
{
	using System.Windows;

	/// <summary>
	///     Interaction logic for Dialog10Diagnostisc.xaml
	/// </summary>
	public partial class Dialog10Diagnostisc : Window
	{
		/// <summary>
		/// The opener sets the diagnostics view model as DataContext; the tabs drive its tests.
		/// </summary>
		public Dialog10Diagnostisc()
		{
			this.InitializeComponent();
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
	}
}
