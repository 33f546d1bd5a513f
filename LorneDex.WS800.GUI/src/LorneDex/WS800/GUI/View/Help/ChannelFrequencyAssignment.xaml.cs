namespace LorneDex.WS800.GUI.View.Help
{
	using System.Windows;

	/// <summary>
	///     Interaction logic for ChannelFrequencyAssignment.xaml
	/// </summary>
	public partial class ChannelFrequencyAssignment : Window
	{
		/// <summary>
		/// Code-behind only loads the XAML; this window keeps no logic.
		/// </summary>
		public ChannelFrequencyAssignment()
		{
			this.InitializeComponent();
		}
	}
}
