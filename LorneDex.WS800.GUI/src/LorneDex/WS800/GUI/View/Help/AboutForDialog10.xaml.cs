namespace LorneDex.WS800.GUI.View.Help
{
	using System.Windows;
	using LorneDex.WS800.GUI.ViewModel.HelpMenu;

	/// <summary>
	///     Interaction logic for AboutForDialog10.xaml
	/// </summary>
	public partial class AboutForDialog10 : Window
	{
		/// <summary>
		/// The view model (AboutDialog10VM) reads the receiver when the window is loaded.
		/// </summary>
		public AboutForDialog10()
		{
			this.InitializeComponent();
			this.Loaded += (s, e) => (this.DataContext as AboutRenlatoVM)?.WindowLoaded.Execute(null);
		}
	}
}
