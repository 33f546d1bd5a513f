namespace LorneDex.WS800.GUI.View.Help
{
	using System.Windows;
	using LorneDex.WS800.GUI.ViewModel.HelpMenu;

	/// <summary>
	///     Interaction logic for AboutForRenlato.xaml
	/// </summary>
	public partial class AboutForRenlato : Window
	{
		/// <summary>
		/// The view model reads the receiver when the window is loaded.
		/// </summary>
		public AboutForRenlato()
		{
			this.InitializeComponent();
			this.Loaded += (s, e) => (this.DataContext as AboutRenlatoVM)?.WindowLoaded.Execute(null);
		}
	}
}
