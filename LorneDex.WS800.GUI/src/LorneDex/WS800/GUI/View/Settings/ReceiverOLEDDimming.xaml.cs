namespace LorneDex.WS800.GUI.View.Settings
{
	using System.Windows;

	/// <summary>
	///     Interaction logic for ReceiverOLEDDimming.xaml
	/// </summary>
	public partial class ReceiverOLEDDimming : Window
	{
		/// <summary>
		/// Code-behind only loads the XAML; this window keeps no logic.
		/// </summary>
		public ReceiverOLEDDimming()
		{
			this.InitializeComponent();
		}
	}
}
