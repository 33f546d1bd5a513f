namespace LorneDex.WS800.GUI.View.OfflineModeSelection
{
	using System.Windows;
	using LorneDex.WS800.GUI.Utilities;

	/// <summary>
	///     Interaction logic for OfflineModeSelectionView.xaml
	/// </summary>
	public partial class OfflineModeSelectionView : Window
	{
		/// <summary>
		/// The opener sets an OfflineModeSelectionVM as DataContext; WindowLoaded gets this window,
		/// which every model choice closes.
		/// </summary>
		public OfflineModeSelectionView()
		{
			this.InitializeComponent();
			this.Loaded += (s, e) => this.Execute("WindowLoaded", this);
		}
	}
}
