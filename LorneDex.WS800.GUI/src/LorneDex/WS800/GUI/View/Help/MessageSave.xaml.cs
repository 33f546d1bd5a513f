namespace LorneDex.WS800.GUI.View.Help
{
	using System.Windows;

	/// <summary>
	///     Interaction logic for MessageSave.xaml
	/// </summary>
	public partial class MessageSave : Window
	{
		private MessageBoxResult _result = MessageBoxResult.Cancel;

		public MessageSave()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Asks whether to save before going on: Save gives Yes, the second button No (go on without
		/// saving), Cancel or closing the window Cancel. The Cancel button is there when button
		/// includes Cancel.
		/// </summary>
		public static MessageBoxResult ShowSave(string title, string message, Window owner, MessageBoxButton button = MessageBoxButton.YesNoCancel)
		{
			var dialog = new MessageSave { Owner = owner, Title = Utilities.Help.GetUIString(title) };
			dialog.message.Text = Utilities.Help.GetUIString(message);
			dialog.cancelButton.Visibility = button == MessageBoxButton.OKCancel || button == MessageBoxButton.YesNoCancel
				? Visibility.Visible : Visibility.Collapsed;
			dialog.ShowDialog();
			return dialog._result;
		}

		private void Save_Click(object sender, RoutedEventArgs e)
		{
			this._result = MessageBoxResult.Yes;
			this.Close();
		}

		private void No_Click(object sender, RoutedEventArgs e)
		{
			this._result = MessageBoxResult.No;
			this.Close();
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
	}
}
