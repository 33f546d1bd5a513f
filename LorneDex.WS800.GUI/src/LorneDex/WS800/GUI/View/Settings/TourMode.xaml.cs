namespace LorneDex.WS800.GUI.View.Settings
{
	using System.Windows;
	using LorneDex.WS800.GUI.ViewModel.Settings;

	/// <summary>
	///     Interaction logic for TourMode.xaml
	/// </summary>
	public partial class TourMode : Window
	{
		/// <summary>
		/// Code-behind only loads the XAML and hands the window to its view model when it is loaded.
		/// </summary>
		public TourMode()
		{
			this.InitializeComponent();
			this.Loaded += (s, e) => ((this.DataContext as TourModeVM)?.WindowLoaded ?? (this.DataContext as TourModeRenlatoVM)?.WindowLoaded)?.Execute(this);
		}

		/// <summary>
		/// Marks the row whose key was edited, so its key can be sent again.
		/// </summary>
		private void Key_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			var row = ((FrameworkElement)sender).DataContext;
			((this.DataContext as TourModeVM)?.KeyChangedCommand ?? (this.DataContext as TourModeRenlatoVM)?.KeyChangedCommand)?.Execute(row);
		}
	}
}
