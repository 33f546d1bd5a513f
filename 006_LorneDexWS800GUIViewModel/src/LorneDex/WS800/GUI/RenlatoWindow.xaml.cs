namespace LorneDex.WS800.GUI
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using LorneDex.WS800.Common.Controls.RenlatoChannel;
	using LorneDex.WS800.GUI.Utilities;

	/// <summary>
	///     Interaction logic for RenlatoWindow.xaml
	/// </summary>
	public partial class RenlatoWindow : Window
	{
		/// <summary>
		/// The opener sets a RenlatoWindowVM as DataContext. WindowLoaded gets this window (it keeps it
		/// as owner of the dialogs and runs the connect sequence); WindowClosing stops the threads
		/// once the window has closed, since the view model's own Closing handler may still cancel
		/// the close.
		/// </summary>
		public RenlatoWindow()
		{
			this.InitializeComponent();
			this.Loaded += (s, e) => this.Execute("WindowLoaded", this);
			this.Closed += (s, e) => this.Execute("WindowClosing", this);
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void ReceiverTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Selectors inside the tab content bubble their own SelectionChanged up to here.
			if (e.OriginalSource == sender && this.receiverTabs.SelectedIndex >= 0)
			{
				this.Execute("ReceiverChanged", null);
			}
		}

		// A channel strip raises its events with Source = the strip and OriginalSource = true for
		// the main output, false for the headphone; the commands read both.
		private void Channel_MuteEvent(object sender, RoutedEventArgs e)
		{
			this.Execute("MuteCommand", e);
		}

		private void Channel_ValueEvent(object sender, RoutedEventArgs e)
		{
			this.Execute("ValueChangedCommand", e);
		}

		private void Channel_ValueEventStart(object sender, RoutedEventArgs e)
		{
			this.Execute("AudioLockCommand", e);
		}

		private void Channel_EventGetSync(object sender, RoutedEventArgs e)
		{
			this.Execute("EventGetSyncCommand", e);
		}

		private void Channel_EditSlot(object sender, RoutedEventArgs e)
		{
			this.Execute("EditSlotCommand", ((RenlatoChannel)sender).Slot.SlotNumber);
		}

		/// <summary>
		/// The strip's alert has run out: the receiver's alert banner is cleared.
		/// </summary>
		private void Channel_UpdateGUINoAlert(object sender, RoutedEventArgs e)
		{
			this.Execute("UpdateGUINoAlertCommand", e);
		}

		/// <summary>
		/// A click on a strip's alert text clears the receiver's alert banner.
		/// </summary>
		private void Channel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if ((e.OriginalSource as FrameworkElement)?.Name == "alerts")
			{
				this.Execute("UpdateGUINoAlertCommand", new RoutedEventArgs(e.RoutedEvent, sender));
			}
		}
	}
}
