namespace LorneDex.WS800.GUI.View.File
{
	using System.Windows;
	using LorneDex.WS800.GUI.ViewModel.FileMenu;

	/// <summary>
	///     Interaction logic for LoadSettingsFromFile.xaml
	/// </summary>
	public partial class LoadSettingsFromFile : Window
	{
		/// <summary>
		/// Code-behind only loads the XAML and hands the window to its view model when it is loaded.
		/// </summary>
		public LoadSettingsFromFile()
		{
			this.InitializeComponent();
			this.Loaded += (s, e) => (this.DataContext as LoadSettingsFromFileVM)?.WindowLoaded.Execute(this);
		}
	}
}
