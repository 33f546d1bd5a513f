namespace LorneDex.WS800.GUI.View.OfflineModeSelection
{
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Input;

	/// <summary>
	///     Interaction logic for OfflineModeSelectionView.xaml
	/// </summary>
	public partial class OfflineModeSelectionView : Window
	{
		/// <summary>
		/// The opener sets an OfflineModeSelectionVM as DataContext; WindowLoaded gets this window,
		/// which every model choice closes.
		/// </summary>
		public OfflineModeSelectionView()
		{
			this.InitializeComponent();
			this.Loaded += (s, e) => this.Execute("WindowLoaded", this);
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
