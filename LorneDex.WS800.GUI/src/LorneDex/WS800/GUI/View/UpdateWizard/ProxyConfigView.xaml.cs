namespace LorneDex.WS800.GUI.View.UpdateWizard
{
	using System.Windows;

	/// <summary>
	///     Interaction logic for ProxyConfigView.xaml
	/// </summary>
	public partial class ProxyConfigView : Window
	{
		/// <summary>
		/// The opener sets a ProxyConfigVM as DataContext; Save stores the port and closes the window.
		/// </summary>
		public ProxyConfigView()
		{
			this.InitializeComponent();
		}
	}
}
