namespace LorneDex.WS800.GUI.View.Connection
{
	using System.Windows;
	using LorneDex.WS800.GUI.ViewModel.Connection;

	/// <summary>
	///     Interaction logic for ConnectToRX.xaml
	/// </summary>
	public partial class ConnectToRX : Window
	{
		/// <summary>
		/// The search starts when the window is loaded; the view model closes the window when it ends.
		/// </summary>
		public ConnectToRX()
		{
			this.InitializeComponent();
			this.Loaded += (s, e) => (this.DataContext as ConnectToRXVM)?.WindowLoaded.Execute(this);
		}
	}
}
