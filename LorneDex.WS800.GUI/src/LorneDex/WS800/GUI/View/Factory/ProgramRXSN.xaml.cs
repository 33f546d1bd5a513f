namespace LorneDex.WS800.GUI.View.Factory
{
	using System.Windows;
	using LorneDex.WS800.GUI.ViewModel.Factory;

	/// <summary>
	///     Interaction logic for ProgramRXSN.xaml
	/// </summary>
	public partial class ProgramRXSN : Window
	{
		/// <summary>
		/// Opened without a view model: the window makes its own ProgramRXSNVM.
		/// </summary>
		public ProgramRXSN()
		{
			this.InitializeComponent();
			this.DataContext = new ProgramRXSNVM(this);
		}
	}
}
