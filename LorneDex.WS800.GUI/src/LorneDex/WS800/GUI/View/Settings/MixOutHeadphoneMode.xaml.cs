namespace LorneDex.WS800.GUI.View.Settings
{
	using System.Windows;

	/// <summary>
	///     Interaction logic for MixOutHeadphoneMode.xaml
	/// </summary>
	public partial class MixOutHeadphoneMode : Window
	{
		/// <summary>
		/// Code-behind only loads the XAML; this window keeps no logic.
		/// </summary>
		public MixOutHeadphoneMode()
		{
			this.InitializeComponent();
		}
	}
}
