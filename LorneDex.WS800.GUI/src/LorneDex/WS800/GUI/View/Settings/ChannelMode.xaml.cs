namespace LorneDex.WS800.GUI.View.Settings
{
	using System.Windows;

	/// <summary>
	///     Interaction logic for ChannelMode.xaml
	/// </summary>
	public partial class ChannelMode : Window
	{
		/// <summary>
		/// Code-behind only loads the XAML; this window keeps no logic.
		/// </summary>
		public ChannelMode()
		{
			this.InitializeComponent();
		}
	}
}
