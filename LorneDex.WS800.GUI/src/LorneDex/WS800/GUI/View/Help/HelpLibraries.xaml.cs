namespace LorneDex.WS800.GUI.View.Help
{
	using System.Windows;

	/// <summary>
	///     Interaction logic for HelpLibraries.xaml
	/// </summary>
	public partial class HelpLibraries : Window
	{
		/// <summary>
		/// The opener sets a HelpLibrariesVM as DataContext and closes the window on its ClosingRequest.
		/// </summary>
		public HelpLibraries()
		{
			this.InitializeComponent();
		}
	}
}
