namespace LorneDex.WS800.GUI.View.Connection
{
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Input;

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

		/// <summary>
		/// Runs the view model's command of that name; like the bindings, the view knows its view
		/// model only by the names of its members.
		/// </summary>
		private void Execute(string command, object parameter)
		{
			if (this.DataContext != null)
			{
				(TypeDescriptor.GetProperties(this.DataContext)[command]?.GetValue(this.DataContext) as ICommand)?.Execute(parameter);
			}
		}
	}
}
