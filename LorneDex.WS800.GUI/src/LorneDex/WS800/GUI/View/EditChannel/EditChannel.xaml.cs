namespace LorneDex.WS800.GUI.View.EditChannel
{
	using System.Windows;

	/// <summary>
	///     Interaction logic for EditChannel.xaml
	/// </summary>
	public partial class EditChannel : Window
	{
		/// <summary>
		/// Code-behind only loads the XAML; this window keeps no logic.
		/// </summary>
		public EditChannel()
		{
			this.InitializeComponent();
		}
	}
}
