namespace LorneDex.WS800.GUI.View.EditChannel
{
	using System.Windows;

	/// <summary>
	///     Interaction logic for EditChannelForRenlato.xaml
	/// </summary>
	public partial class EditChannelForRenlato : Window
	{
		/// <summary>
		/// Code-behind only loads the XAML; this window keeps no logic.
		/// </summary>
		public EditChannelForRenlato()
		{
			this.InitializeComponent();
		}
	}
}
