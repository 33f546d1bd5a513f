namespace LorneDex.WS800.GUI.View.UpdateWizard
{
	using System.Windows;

	/// <summary>
	///     Interaction logic for RecoverRX.xaml
	/// </summary>
	public partial class RecoverRX : Window
	{
		/// <summary>
		/// The opener sets a RecoverVM as DataContext; Retry or Close tells it what to do next.
		/// </summary>
		public RecoverRX()
		{
			this.InitializeComponent();
		}
	}
}
