namespace LorneDex.WS800.GUI.View.Connection
{
	using System.Windows;
	using LorneDex.WS800.GUI.Utilities;

	/// <summary>
	///     Interaction logic for ConnectionV.xaml
	/// </summary>
	public partial class ConnectionV : Window
	{
		/// <summary>
		/// The Welcome window sets a ConnectionVM as DataContext and places this window from its
		/// Width. Loading starts the COM-port watcher; closing saves the setup and stops the watcher
		/// and any running search.
		/// </summary>
		public ConnectionV()
		{
			this.InitializeComponent();
			this.Loaded += (s, e) => this.Execute("WindowLoaded", this);
			this.Closing += (s, e) => this.Execute("WindowClosing", this);
		}
	}
}
