namespace LorneDex.WS800.GUI.View.Settings
{
	using System.Windows;

	/// <summary>
	///     Interaction logic for AntenaPhantomPowerView.xaml
	/// </summary>
	public partial class AntenaPhantomPowerView : Window
	{
		/// <summary>
		/// Code-behind only loads the XAML; this window keeps no logic.
		/// </summary>
		public AntenaPhantomPowerView()
		{
			this.InitializeComponent();
		}
	}
}
