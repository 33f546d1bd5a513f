namespace LorneDex.WS800.GUI.View.EditChannel
{
	using System.Windows;

	/// <summary>
	///     Interaction logic for EditChannelForDialog10.xaml
	/// </summary>
	public partial class EditChannelForDialog10 : Window
	{
		/// <summary>
		/// Code-behind only loads the XAML; this window keeps no logic.
		/// </summary>
		public EditChannelForDialog10()
		{
			this.InitializeComponent();
		}
	}
}
