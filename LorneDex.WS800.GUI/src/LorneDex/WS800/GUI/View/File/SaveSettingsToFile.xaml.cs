namespace LorneDex.WS800.GUI.View.File
{
	using System.Windows;
	using LorneDex.WS800.GUI.ViewModel.FileMenu;

	/// <summary>
	///     Interaction logic for SaveSettingsToFile.xaml
	/// </summary>
	public partial class SaveSettingsToFile : Window
	{
		/// <summary>
		/// Code-behind only loads the XAML and hands the window to its view model when it is loaded.
		/// </summary>
		public SaveSettingsToFile()
		{
			this.InitializeComponent();
			this.Loaded += (s, e) => (this.DataContext as SaveSettingsToFileVM)?.WindowLoaded.Execute(this);
		}
	}
}
