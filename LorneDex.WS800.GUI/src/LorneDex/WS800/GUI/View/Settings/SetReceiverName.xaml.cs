namespace LorneDex.WS800.GUI.View.Settings
{
	using System.Windows;

	/// <summary>
	///     Interaction logic for SetReceiverName.xaml
	/// </summary>
	public partial class SetReceiverName : Window
	{
		/// <summary>
		/// Code-behind only loads the XAML; this window keeps no logic.
		/// </summary>
		public SetReceiverName()
		{
			this.InitializeComponent();
		}
	}
}
