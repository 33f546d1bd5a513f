namespace LorneDex.WS800.GUI.View.Help
{
	using System.Windows;

	/// <summary>
	///     Interaction logic for HelpPopup.xaml
	/// </summary>
	public partial class HelpPopup : Window
	{
		/// <summary>
		/// Shows a HelpVM (title and text); Help.ShowHelp and Help.ShowReleaseNote open it.
		/// </summary>
		public HelpPopup()
		{
			this.InitializeComponent();
		}
	}
}
