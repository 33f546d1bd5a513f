namespace LorneDex.WS800.GUI
{
	using System.Windows;
	using LorneDex.WS800.Common.Controls.RenlatoChannel;
	using LorneDex.WS800.GUI.Utilities;

	/// <summary>
	///     Interaction logic for RenlatoWindow.xaml
	/// </summary>
	public partial class RenlatoWindow : ReceiverWindow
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
		}

		private void Channel_EditSlot(object sender, RoutedEventArgs e)
		{
			this.Execute("EditSlotCommand", ((RenlatoChannel)sender).Slot.SlotNumber);
		}
	}
}
