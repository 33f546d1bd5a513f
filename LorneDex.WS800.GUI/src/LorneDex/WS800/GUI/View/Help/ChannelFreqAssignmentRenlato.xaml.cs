namespace LorneDex.WS800.GUI.View.Help
{
	using System.Windows;

	/// <summary>
	///     Interaction logic for ChannelFreqAssignmentRenlato.xaml
	/// </summary>
	public partial class ChannelFreqAssignmentRenlato : Window
	{
		/// <summary>
		/// Code-behind only loads the XAML; this window keeps no logic.
		/// </summary>
		public ChannelFreqAssignmentRenlato()
		{
			this.InitializeComponent();
		}
	}
}
