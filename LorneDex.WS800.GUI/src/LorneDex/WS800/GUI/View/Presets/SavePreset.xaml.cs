namespace LorneDex.WS800.GUI.View.Presets
{
	using System.Windows;
	using LorneDex.WS800.GUI.ViewModel.Presets;

	/// <summary>
	///     Interaction logic for SavePreset.xaml
	/// </summary>
	public partial class SavePreset : Window
	{
		/// <summary>
		/// Code-behind only loads the XAML and hands the window to its view model when it is loaded.
		/// </summary>
		public SavePreset()
		{
			this.InitializeComponent();
			this.Loaded += (s, e) => ((this.DataContext as SavePresetVM)?.WindowLoaded ?? (this.DataContext as SavePresetRenlatoVM)?.WindowLoaded)?.Execute(this);
		}
	}
}
