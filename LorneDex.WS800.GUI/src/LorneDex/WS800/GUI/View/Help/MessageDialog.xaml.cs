/*
 * Shows a modal message box with Yes/No or OK buttons, plus Cancel when asked, and returns the
 * button the user chose. Show sets which buttons are visible and a default result, then opens the
 * dialog. Each click handler stores its result through Answer and closes the window, and Show
 * returns whatever result is stored when the dialog ends. ShowError, ShowInfo and ShowWarning
 * forward to Show.
 */
namespace LorneDex.WS800.GUI.View.Help
{
	using System.Windows;

	/// <summary>
	///     Interaction logic for MessageDialog.xaml
	/// </summary>
	public partial class MessageDialog : Window
	{
		/// <summary>
		/// Holds the result Show returns: first the default for closing without a button, then
		/// whatever Answer stores.
		/// </summary>
		private MessageBoxResult _result;

		public MessageDialog()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// The program's message box. Title and message may be resource keys or ready text; detail,
		/// when given, is shown under a show-more expander. Closing the window without a button
		/// gives Cancel where there is a Cancel button, else No or OK.
		/// </summary>
		public static MessageBoxResult Show(string title, string message, MessageBoxButton button, MessageBoxImage image, Window owner, string detail = null)
		{
			// Dispatcher.Invoke runs the dialog on the UI thread and blocks the caller until it
			// closes, so Show can be called from worker threads.
			return Application.Current.Dispatcher.Invoke(() =>
			{
				var dialog = new MessageDialog { Owner = owner, Title = Utilities.Help.GetUIString(title) };
				dialog.message.Text = Utilities.Help.GetUIString(message);
				if (detail != null)
				{
					dialog.detail.Text = detail;
					dialog.detailExpander.Visibility = Visibility.Visible;
				}

				// YesNo and YesNoCancel show Yes and No and hide OK; any other value shows OK
				// instead.
				var yesNo = button == MessageBoxButton.YesNo || button == MessageBoxButton.YesNoCancel;
				dialog.yesButton.Visibility = yesNo ? Visibility.Visible : Visibility.Collapsed;
				dialog.noButton.Visibility = yesNo ? Visibility.Visible : Visibility.Collapsed;
				dialog.okButton.Visibility = yesNo ? Visibility.Collapsed : Visibility.Visible;
				dialog.cancelButton.Visibility = button == MessageBoxButton.OKCancel || button == MessageBoxButton.YesNoCancel
					? Visibility.Visible : Visibility.Collapsed;
				// For example, YesNoCancel starts at Cancel, YesNo at No, and OK at OK.
				dialog._result = dialog.cancelButton.Visibility == Visibility.Visible ? MessageBoxResult.Cancel
					: (yesNo ? MessageBoxResult.No : MessageBoxResult.OK);

				dialog.ShowDialog();
				return dialog._result;
			});
		}

		public static MessageBoxResult ShowError(string title, string message, Window owner, MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.Error)
		{
			return Show(title, message, button, image, owner);
		}

		public static MessageBoxResult ShowInfo(string title, string message, Window owner, MessageBoxButton button = MessageBoxButton.OK, string detail = null)
		{
			return Show(title, message, button, MessageBoxImage.Information, owner, detail);
		}

		public static MessageBoxResult ShowWarning(string title, string message, Window owner, MessageBoxButton button = MessageBoxButton.OK)
		{
			return Show(title, message, button, MessageBoxImage.Warning, owner);
		}

		private void Yes_Click(object sender, RoutedEventArgs e)
		{
			this.Answer(MessageBoxResult.Yes);
		}

		private void No_Click(object sender, RoutedEventArgs e)
		{
			this.Answer(MessageBoxResult.No);
		}

		private void OK_Click(object sender, RoutedEventArgs e)
		{
			this.Answer(MessageBoxResult.OK);
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			this.Answer(MessageBoxResult.Cancel);
		}

		/// <summary>
		/// The result must be stored before Close, because Show reads it as soon as ShowDialog
		/// returns.
		/// </summary>
		private void Answer(MessageBoxResult result)
		{
			this._result = result;
			this.Close();
		}
	}
}
