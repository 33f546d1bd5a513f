namespace LorneDex.WS800.GUI.View.Help
{
	using System.Windows;

	/// <summary>
	///     Interaction logic for HelpStanbyMode.xaml
	/// </summary>
	public partial class HelpStanbyMode : Window
	{
		/// <summary>
		/// Fixed help text about RF standby; it has no view model.
		/// </summary>
		public HelpStanbyMode()
		{
			this.InitializeComponent();
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
	}
}
