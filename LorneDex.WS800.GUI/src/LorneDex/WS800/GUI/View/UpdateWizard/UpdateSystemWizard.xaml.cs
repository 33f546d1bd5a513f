namespace LorneDex.WS800.GUI.View.UpdateWizard
{
	using System.Windows;

	/// <summary>
	///     Interaction logic for UpdateSystemWizard.xaml
	/// </summary>
	public partial class UpdateSystemWizard : Window
	{
		/// <summary>
		/// The opener sets an UpdateSystemWizardVM as DataContext; each button opens one step of the update.
		/// </summary>
		public UpdateSystemWizard()
		{
			this.InitializeComponent();
		}
	}
}
