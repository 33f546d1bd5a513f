namespace LorneDex.WS800.GUI.View.Settings
{
	using System.Windows;

	/// <summary>
	///     Interaction logic for EthernetSettings.xaml
	/// </summary>
	public partial class EthernetSettings : Window
	{
		/// <summary>
		/// Code-behind only loads the XAML; this window keeps no logic.
		/// </summary>
		public EthernetSettings()
		{
			this.InitializeComponent();
		}
	}
}
