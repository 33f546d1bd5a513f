namespace LorneDex.WS800.GUI
{
	using System.Windows;
	using LorneDex.WS800.GUI.ViewModel;

	/// <summary>
	///     Interaction logic for WelcomeWindow.xaml
	/// </summary>
	public partial class WelcomeWindow : Window
	{
		/// <summary>
		/// The window makes its own WelcomeWindowVM (XAML) and hands itself to WindowLoaded, which
		/// keeps it as owner of the dialogs and starts the driver install on the first start.
		/// </summary>
		public WelcomeWindow()
		{
			this.InitializeComponent();
			this.Loaded += (s, e) => (this.DataContext as WelcomeWindowVM)?.WindowLoaded.Execute(this);
		}
	}
}
