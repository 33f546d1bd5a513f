namespace LorneDex.WS800.GUI.View.Settings
{
	using System.Windows;

	/// <summary>
	///     Interaction logic for RedundancyRenlato.xaml
	/// </summary>
	public partial class RedundancyRenlato : Window
	{
		/// <summary>
		/// Code-behind only loads the XAML; this window keeps no logic.
		/// </summary>
		public RedundancyRenlato()
		{
			this.InitializeComponent();
		}
	}
}
