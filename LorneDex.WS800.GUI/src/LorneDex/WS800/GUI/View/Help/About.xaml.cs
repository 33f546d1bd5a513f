namespace LorneDex.WS800.GUI.View.Help
{
	using System.Windows;
	using LorneDex.WS800.GUI.ViewModel.HelpMenu;

	/// <summary>
	///     Interaction logic for About.xaml
	/// </summary>
	public partial class About : Window
	{
		/// <summary>
		/// The view model reads the receiver when the window is loaded and cancels its reads when it is closed.
		/// </summary>
		public About()
		{
			this.InitializeComponent();
			this.Loaded += (s, e) => (this.DataContext as AboutVM)?.WindowLoaded.Execute(this);
			this.Closed += (s, e) => (this.DataContext as AboutVM)?.WindowClosed.Execute(null);
		}
	}
}
