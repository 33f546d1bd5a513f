namespace LorneDex.WS800.GUI
{
	using System.Windows;
	using LorneDex.WS800.Common.Controls.Dialog10Channel;
	using LorneDex.WS800.GUI.Utilities;

	/// <summary>
	///     Interaction logic for Dialog10Window.xaml
	/// </summary>
	public partial class Dialog10Window : ReceiverWindow
	{
		/// <summary>
		/// The opener sets a Dialog10WindowVM as DataContext. WindowLoaded gets this window (it keeps it
		/// as owner of the dialogs and runs the connect sequence); WindowClosing stops the threads
		/// once the window has closed, since the view model's own Closing handler may still cancel
		/// the close.
		/// </summary>
		public Dialog10Window()
		{
			this.InitializeComponent();
		}

		private void Channel_EditSlot(object sender, RoutedEventArgs e)
		{
			this.Execute("EditSlotCommand", ((Dialog10Channel)sender).Slot.SlotNumber);
		}
	}
}
