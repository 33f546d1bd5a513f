namespace LorneDex.WS800.GUI
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using LorneDex.WS800.GUI.Utilities;

	/// <summary>
	///     What the receiver windows (WS800, Renlato, Dialog10) share: the view model's window
	///     commands and the handlers their XAML names.
	/// </summary>
	public class ReceiverWindow : Window
	{
		/// <summary>
		/// The opener sets the window's view model as DataContext. WindowLoaded gets this window;
		/// WindowClosing stops the threads once the window has closed, since the view model's own
		/// Closing handler may still cancel the close.
		/// </summary>
		public ReceiverWindow()
		{
			this.Loaded += (s, e) => this.Execute("WindowLoaded", this);
			this.Closed += (s, e) => this.Execute("WindowClosing", this);
		}

		protected void Close_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		protected void ReceiverTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Selectors inside the tab content bubble their own SelectionChanged up to here;
			// the sender is the window's receiverTabs.
			if (e.OriginalSource == sender && ((TabControl)sender).SelectedIndex >= 0)
			{
				this.Execute("ReceiverChanged", null);
			}
		}

		// A channel strip raises its events with Source = the strip and OriginalSource = true for
		// the main output, false for the headphone; the commands read both.
		protected void Channel_MuteEvent(object sender, RoutedEventArgs e)
		{
			this.Execute("MuteCommand", e);
		}

		protected void Channel_ValueEvent(object sender, RoutedEventArgs e)
		{
			this.Execute("ValueChangedCommand", e);
		}

		protected void Channel_ValueEventStart(object sender, RoutedEventArgs e)
		{
			this.Execute("AudioLockCommand", e);
		}

		protected void Channel_EventGetSync(object sender, RoutedEventArgs e)
		{
			this.Execute("EventGetSyncCommand", e);
		}

		/// <summary>
		/// The strip's alert has run out: the receiver's alert banner is cleared (Renlato and Dialog10 strips).
		/// </summary>
		protected void Channel_UpdateGUINoAlert(object sender, RoutedEventArgs e)
		{
			this.Execute("UpdateGUINoAlertCommand", e);
		}

		/// <summary>
		/// A click on a strip's alert text clears the receiver's alert banner.
		/// </summary>
		protected void Channel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if ((e.OriginalSource as FrameworkElement)?.Name == "alerts")
			{
				this.Execute("UpdateGUINoAlertCommand", new RoutedEventArgs(e.RoutedEvent, sender));
			}
		}
	}
}
