namespace LorneDex.WS800.GUI.View.Settings
{
	using System.Windows;
	using LorneDex.WS800.GUI.ViewModel.Settings;

	/// <summary>
	///     Interaction logic for AntennaSetup.xaml
	/// </summary>
	public partial class AntennaSetup : Window
	{
		/// <summary>
		/// Code-behind only loads the XAML and hands the window to its view model when it is loaded.
		/// </summary>
		public AntennaSetup()
		{
			this.InitializeComponent();
			this.Loaded += (s, e) => (this.DataContext as AntennaSetupVM)?.WindowLoaded.Execute(this);
		}
	}
}
