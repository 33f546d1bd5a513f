namespace LorneDex.WS800.GUI.View.GPIO
{
	using System.Windows;
	using LorneDex.WS800.GUI.ViewModel.GPIO;

	/// <summary>
	///     Interaction logic for GPIO.xaml
	/// </summary>
	public partial class GPIO : Window
	{
		/// <summary>
		/// The view model gets the window when it is loaded and cancels its reads when it is closed.
		/// </summary>
		public GPIO()
		{
			this.InitializeComponent();
			this.Loaded += (s, e) => (this.DataContext as GPIOVM)?.WindowLoaded.Execute(this);
			this.Closed += (s, e) => (this.DataContext as GPIOVM)?.WindowClosed.Execute(null);
		}
	}
}
