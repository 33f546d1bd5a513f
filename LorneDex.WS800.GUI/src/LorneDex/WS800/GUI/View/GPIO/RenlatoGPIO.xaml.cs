namespace LorneDex.WS800.GUI.View.GPIO
{
	using System.Windows;
	using LorneDex.WS800.GUI.ViewModel.GPIO;

	/// <summary>
	///     Interaction logic for RenlatoGPIO.xaml
	/// </summary>
	public partial class RenlatoGPIO : Window
	{
		/// <summary>
		/// The view model reads the GPIO flags when the window is loaded.
		/// </summary>
		public RenlatoGPIO()
		{
			this.InitializeComponent();
			this.Loaded += (s, e) => (this.DataContext as RenlatoGPIOVM)?.WindowLoaded.Execute(this);
		}
	}
}
