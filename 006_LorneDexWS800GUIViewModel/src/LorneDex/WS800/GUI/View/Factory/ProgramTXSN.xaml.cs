namespace LorneDex.WS800.GUI.View.Factory
{
	using System.Windows;

	/// <summary>
	///     Interaction logic for ProgramTXSN.xaml
	/// </summary>
	public partial class ProgramTXSN : Window
	{
		/// <summary>
		/// Opened without a view model. The first commit holds no command that writes a transmitter serial number, so the window offers none.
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
