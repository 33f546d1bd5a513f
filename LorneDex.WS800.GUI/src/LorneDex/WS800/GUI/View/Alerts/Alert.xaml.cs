namespace LorneDex.WS800.GUI.View.Alerts
{
	using System.Windows;

	/// <summary>
	///     Interaction logic for Alert.xaml
	/// </summary>
	public partial class Alert : Window
	{
		/// <summary>
		/// Code-behind only loads the XAML; this window keeps no logic.
		/// </summary>
		public Alert()
		{
			this.InitializeComponent();
		}
	}
}
