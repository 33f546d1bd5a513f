namespace LorneDex.WS800.GUI
{
	using System.Windows;
	using LorneDex.WS800.Common.Controls.Channel;
	using LorneDex.WS800.GUI.Utilities;

	/// <summary>
	///     Interaction logic for WS800Window.xaml
	/// </summary>
	public partial class WS800Window : ReceiverWindow
	{
		/// <summary>
		/// The opener sets a WS800WindowVM as DataContext. WindowLoaded gets this window (it reads
		/// the receivers and starts polling); WindowClosing stops the threads once the window has
		/// closed, since the view model's own Closing handler may still cancel the close.
		/// </summary>
		public WS800Window()
		{
			this.InitializeComponent();
		}

		private void Channel_EditSlot(object sender, RoutedEventArgs e)
		{
			this.Execute("EditSlotCommand", ((Channel)sender).Slot.SlotNumber);
		}
	}
}
