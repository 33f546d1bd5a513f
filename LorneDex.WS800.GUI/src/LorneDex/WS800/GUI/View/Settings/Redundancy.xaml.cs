namespace LorneDex.WS800.GUI.View.Settings
{
	using System.Windows;

	/// <summary>
	///     Interaction logic for Redundancy.xaml
	/// </summary>
	public partial class Redundancy : Window
	{
		/// <summary>
		/// Code-behind only loads the XAML; this window keeps no logic.
		/// </summary>
		public Redundancy()
		{
			this.InitializeComponent();
		}
	}
}
