namespace LorneDex.WS800.GUI.View.Factory
{
	using System.Windows;

	/// <summary>
	///     Interaction logic for ProgramTXSN.xaml
	/// </summary>
	public partial class ProgramTXSN : Window
	{
		/// <summary>
		/// Opened without a view model; no command writes a transmitter serial number, so the window only closes.
		/// </summary>
		public ProgramTXSN()
		{
			this.InitializeComponent();
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
	}
}
