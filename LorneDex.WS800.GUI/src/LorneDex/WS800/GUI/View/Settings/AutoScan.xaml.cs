namespace LorneDex.WS800.GUI.View.Settings
{
	using System.Windows;

	/// <summary>
	///     Interaction logic for AutoScan.xaml
	/// </summary>
	public partial class AutoScan : Window
	{
		/// <summary>
		/// Code-behind only loads the XAML; this window keeps no logic.
		/// </summary>
		public AutoScan()
		{
			this.InitializeComponent();
		}
	}
}
