namespace LorneDex.WS800.GUI.View.Settings
{
	using System.Windows;
	using LorneDex.WS800.GUI.ViewModel.Settings;

	/// <summary>
	///     Interaction logic for BandShiftView.xaml
	/// </summary>
	public partial class BandShiftView : Window
	{
		/// <summary>
		/// Code-behind only loads the XAML and hands the window to its view model when it is loaded.
		/// </summary>
		public BandShiftView()
		{
			this.InitializeComponent();
			this.Loaded += (s, e) => (this.DataContext as BandShiftVM)?.WindowLoaded.Execute(this);
		}
	}
}
