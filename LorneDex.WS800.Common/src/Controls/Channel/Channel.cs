/*
 * Shows one slot as a user control and colours each of its settings by whether the value the
 * device reports matches the value the user or a preset asked for. Each time the Slot dependency
 * property gets a new value, SlotDataValidator coerces it and then SlotDataChanged runs. In online
 * mode that callback calls one UpdateSync method per setting in a fixed order, then combines their
 * NeedToSync flags into the slot's overall Sync status. In offline mode it compares the old and
 * new slots field by field. The online methods share the slot's TimeUpdates grace counter and this
 * control's confirmation counters, so every pass depends on state left by earlier passes. Mute,
 * volume, drag and edit actions from child controls are raised again as bubbling routed events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LorneDex.WS800.Common.Converter;
using LorneDex.WS800.Common.Helper;
using LorneDex.WS800.Model.Slot;
using Color = System.Windows.Media.Color;
using log4net;
using System.Reflection;

namespace LorneDex.WS800.Common.Controls.Channel
{
	/// <summary>
	/// Interaction logic for Channel.xaml
	/// </summary>
	public partial class Channel : UserControl
	{
		/// <summary>
		/// Shared by every instance; used only to record exceptions caught in SlotDataChanged.
		/// </summary>
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Bubbling event raised with this control as its source when the edit button is clicked,
		/// so any ancestor can handle it.
		/// </summary>
		public static readonly RoutedEvent EditSlotEvent = EventManager.RegisterRoutedEvent("EditSlot", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Channel));
		/// <summary>
		/// Raised by both volume controls. The bool passed as the RoutedEventArgs source argument
		/// is how a listener tells the sender apart: true for MainVolumn, false for HPVolumn.
		/// </summary>
		public static readonly RoutedEvent MuteEventHandler = EventManager.RegisterRoutedEvent("MuteEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Channel));
		/// <summary>
		/// Uses the same true/false source convention as MuteEvent, raised when either volume
		/// control reports a value.
		/// </summary>
		public static readonly RoutedEvent ValueEventHandler = EventManager.RegisterRoutedEvent("ValueEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Channel));
		/// <summary>
		/// Raised when a volume control reports a drag start; it carries no true/false source.
		/// </summary>
		public static readonly RoutedEvent ValueEventStartHandler = EventManager.RegisterRoutedEvent("ValueEventStart", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Channel));
		/// <summary>
		/// Raised only by SendGetSyncEvent.
		/// </summary>
		public static readonly RoutedEvent EventGetSyncHandler = EventManager.RegisterRoutedEvent("EventGetSync", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Channel));
		/// <summary>
		/// Replacing this property drives the whole sync display. SlotDataValidator coerces the
		/// incoming slot first, and then SlotDataChanged compares it with the previous one.
		/// Changing fields on the current slot object in place does not raise the change callback,
		/// so the display only refreshes when a slot is assigned.
		/// </summary>
		public static readonly DependencyProperty SlotProperty = 
                        DependencyProperty.Register("Slot", typeof(LorneDex.WS800.Model.Slot.Slot), 
                        typeof(Channel), 
                        new FrameworkPropertyMetadata(SlotDataChanged, SlotDataValidator));
		/// <summary>
		/// Confirmation countdowns, one per setting. While a setting is flagged NeedToSync and the
		/// device already reports the requested value, each pass uses one count before the setting
		/// is shown as synced. They start at 0. They are set to TIME_UPDATE whenever a loaded
		/// preset leaves any setting unsynced.
		/// </summary>
		private int _statCountPreampGain;
		private int _statCountTXRFPower;
		private int _statCountLowCut;
		private int _statCountRfStandbyMode;
		private int _stateCountTxLock;
		/// <summary>
		/// Countdown for the channel number only. An edited channel change sets it to 3, and a
		/// preset load never resets it.
		/// </summary>
		private int _stateCountChannelChange;
		private int _statePowerSwitchMode;
		private int _stateButtonMode;
		/// <summary>
		/// Grace length, in passes, that a preset-driven change writes to Slot.TimeUpdates; edits
		/// write 15 instead. It is also the start value for the confirmation countdowns.
		/// </summary>
		private const int TIME_UPDATE = 25;
		/// <summary>
		/// Counts online passes that end with something unsynced while a preset is loaded. On the
		/// second such pass, IsLoadedPreset is cleared and this goes back to 0.
		/// </summary>
		private int _flag;
		#region EVENT
		/// <summary>
		/// CLR wrapper so XAML and code can subscribe to the routed event with += and -=; the other
		/// wrappers below follow the same pattern.
		/// </summary>
		public event RoutedEventHandler EditSlot
		{
            add { AddHandler(EditSlotEvent, value); }
            remove { RemoveHandler(EditSlotEvent, value); }
		}

		public event RoutedEventHandler MuteEvent
		{
			add { AddHandler(MuteEventHandler, value); }
			remove { RemoveHandler(MuteEventHandler, value); }
		}

		public event RoutedEventHandler ValueEvent
		{
			add { AddHandler(ValueEventHandler, value); }
			remove { RemoveHandler(ValueEventHandler, value); }
		}

        public event RoutedEventHandler ValueEventStart
        {
            add { AddHandler(ValueEventStartHandler, value); }
            remove { RemoveHandler(ValueEventStartHandler, value); }
        }
        public event RoutedEventHandler EventGetSync
        {
            add { AddHandler(EventGetSyncHandler, value); }
            remove { RemoveHandler(EventGetSyncHandler, value); }
        }
		#endregion

		#region CONSTRUCTOR
		public Channel()
		{
			// Builds the named elements (txRF, lowCut, btnMode and the rest) that the sync methods
			// restyle. They are null until this runs.
			InitializeComponent();
		}
		#endregion

		#region GET SET
		/// <summary>
		/// Reads and writes go through the dependency property, so setting Slot in code triggers
		/// coercion and SlotDataChanged just as a binding would.
		/// </summary>
		public LorneDex.WS800.Model.Slot.Slot Slot
		{
			get { return (LorneDex.WS800.Model.Slot.Slot)GetValue(SlotProperty); }
			set { SetValue(SlotProperty, value); }
		}
		#endregion

		#region DEP CHANGED
		/// <summary>
		/// Runs after the new value is stored, so channel.Slot and newValue are the same object and
		/// oldValue is the slot being replaced. All of the work sits in one try block. A missing
		/// style resource, a null new slot, or a null old slot reached in the online branch throws,
		/// and the exception is only logged. Any styles and flags written before that point stay as
		/// they are.
		/// </summary>
		private static void SlotDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
            try
            {
                // The converters are created again on every pass and are used only to format
                // values for the text elements.
                var enumconverter = new EnumToFriendlyNameConverter();
                var txGainConverter = new TxGainConverter();
                // The method is static, so every per-instance field and element is reached through
                // this cast of the sender.
                var channel = (d as Channel);
                var oldValue = e.OldValue as LorneDex.WS800.Model.Slot.Slot;
                var newValue = e.NewValue as LorneDex.WS800.Model.Slot.Slot;
                // Read from the incoming slot before any method below rewrites its Sync. Only the
                // offline branch uses it, so offline decisions see the status the slot arrived
                // with.
                var isSynced = newValue.Sync == SyncStatus.SyncOK;

                // FindResource searches this control and its ancestors and throws if a key is
                // missing; the catch below turns that into a log entry.
                var needToSyncColor = (Style)(channel.FindResource("NeedToSyncColor"));
                var needToSyncBackgroundColor = (Style)(channel.FindResource("NeedToSyncBackground"));
                var isSyncBackgroundColor = (Style)(channel.FindResource("IsSyncBackground"));
                var syncedColor = (Style)(channel.FindResource("SyncOKColor"));

                // The call order matters. Name and channel number never touch TimeUpdates. The
                // seven calls from TX gain onward each use one count and return while it is
                // positive, except when they return earlier for an Off or Muted transmitter, or,
                // for TxLock, a Boundary or Podium type. A grace value of 25 therefore drains
                // about 7 per pass (25, 18, 11, 4, 0) and lasts about four passes.
                if (newValue.IsOnlineMode)
                {
                    channel.UpdateSyncName(channel, oldValue, newValue, enumconverter,
                        needToSyncColor, needToSyncBackgroundColor, syncedColor, isSyncBackgroundColor);
                    channel.UpdateSyncChannelNumber(channel, oldValue, newValue, enumconverter,
                        needToSyncColor, needToSyncBackgroundColor, syncedColor, isSyncBackgroundColor);
                    channel.UpdateSyncTXGain(channel, oldValue, newValue, txGainConverter,
                        needToSyncColor, needToSyncBackgroundColor, syncedColor, isSyncBackgroundColor);
                    channel.UpdateSyncLowCut(channel, oldValue, newValue, enumconverter,
                        needToSyncColor, needToSyncBackgroundColor, syncedColor, isSyncBackgroundColor);
                    channel.UpdateSyncTxRFPower(channel, oldValue, newValue, enumconverter,
                        needToSyncColor, needToSyncBackgroundColor, syncedColor, isSyncBackgroundColor);
                    channel.UpdateSyncPowerSwitchMode(channel, oldValue, newValue, enumconverter,
                        needToSyncColor, needToSyncBackgroundColor, syncedColor, isSyncBackgroundColor);
                    channel.UpdateSyncButtonMode(channel, oldValue, newValue, enumconverter,
                        needToSyncColor, needToSyncBackgroundColor, syncedColor, isSyncBackgroundColor);
                    channel.UpdateSyncTxLock(channel, oldValue, newValue, enumconverter,
                        needToSyncColor, needToSyncBackgroundColor, syncedColor, isSyncBackgroundColor);
                    channel.UpdateSyncRFStanbyMode(channel, oldValue, newValue, enumconverter,
                        needToSyncColor, needToSyncBackgroundColor, syncedColor, isSyncBackgroundColor);
                    // The overall status is the OR of the per-setting flags that the calls above
                    // just wrote, so a single pending setting marks the whole slot NeedToSync.
                    if (channel.Slot.NeedToSyncButtonMode || channel.Slot.NeedToSyncLowCut ||
                        channel.Slot.NeedToSyncPowerSwitchMode ||
                        channel.Slot.NeedToSyncRFStandbyMode || channel.Slot.NeedToSyncTxLock ||
                        channel.Slot.NeedToSyncTxRFPower || channel.Slot.NeedToSynName || channel.Slot.NeedToSyncChannelNumber || channel.Slot.NeedToSyncTxPreampGain)
                    {
                        channel.Slot.Sync = SyncStatus.NeedToSync;
                        // While a preset is loaded, the confirmation counters are reset to 25 on
                        // every unsynced pass. Their countdown only really starts after
                        // IsLoadedPreset is cleared. For example, the first such pass leaves _flag
                        // at 1, and the second reaches 2, clears the preset flag and resets _flag
                        // to 0.
                        if (channel.Slot.IsLoadedPreset)
                        {
                            channel._flag++;
                            if (channel._flag == 2)
                            {
                                channel.Slot.IsLoadedPreset = false;
                                channel._flag = 0;
                            }
                            // _stateCountChannelChange is left alone here; the channel number
                            // relies on the count of 3 set by edits.
                            channel._statCountLowCut = TIME_UPDATE;
                            channel._statCountTXRFPower = TIME_UPDATE;
                            channel._statePowerSwitchMode = TIME_UPDATE;
                            channel._statCountRfStandbyMode = TIME_UPDATE;
                            channel._statCountPreampGain = TIME_UPDATE;
                            channel._stateButtonMode = TIME_UPDATE;
                            channel._stateCountTxLock = TIME_UPDATE;
                        }
                    }
                    else
                    {
                        // The slot is marked SyncOK only when none of the nine flags is set after
                        // this pass.
                        channel.Slot.Sync = SyncStatus.SyncOK;
                    }
                    // Cleared only after all the methods have run, since each of them reads
                    // IsEdited to choose its edit branch.
                    channel.Slot.IsEdited = false;
                }
                else
                {
                    // Offline there is no device to confirm against, so settings are judged only
                    // by whether the new slot differs from the old one.
                    channel.UpdateSyncStatusOfflineMode(channel, oldValue, newValue, needToSyncColor,
                        needToSyncBackgroundColor, syncedColor, isSyncBackgroundColor, isSynced);
                }
            } 
            catch (Exception ex)
            {
                // Logged and swallowed, so a failing pass does not propagate into the property
                // system.
                logger.Error(ex);
            }
		}

		/// <summary>
		/// Raises EventGetSync from this control with false as the source argument.
		/// </summary>
		private void SendGetSyncEvent()
		{
			RaiseEvent(new RoutedEventArgs(EventGetSyncHandler, false));
		}
		/// <summary>
		/// Coerce callback that runs before SlotDataChanged. It changes the incoming slot object
		/// itself: when the transmitter is Off, RF signal levels A and B and the audio level are
		/// forced to 0. A null slot is returned unchanged.
		/// </summary>
		private static object SlotDataValidator(DependencyObject d, object baseValue)
		{
			LorneDex.WS800.Model.Slot.Slot slot = (LorneDex.WS800.Model.Slot.Slot)baseValue;
			if (slot != null && slot.TxStatus == TxStatus.Off)
			{
				slot.RfChannel.RfSignalAX = 0;
				slot.RfChannel.RfSignalBX = 0;
				slot.AudioLevel = 0;
			}
			return slot;
		}
		#endregion

		#region HANDLER METHOD
		/// <summary>
		/// False here, and true in MainVolumn_MuteEvent, is passed as the source argument; that is
		/// how a listener tells the two controls apart.
		/// </summary>
		private void HPVolumn_MuteEvent(object sender, RoutedEventArgs e)
		{
			RaiseEvent(new RoutedEventArgs(MuteEventHandler, false));
		}

		private void MainVolumn_MuteEvent(object sender, RoutedEventArgs e)
		{
			RaiseEvent(new RoutedEventArgs(MuteEventHandler, true));
		}

		private void MainVolumnControl_ValueEvent(object sender, RoutedEventArgs e)
		{
			// True marks the main volume control, matching the mute convention.
			RaiseEvent(new RoutedEventArgs(ValueEventHandler ,true));
		}

		private void HPVolumnControl_ValueEvent(object sender, RoutedEventArgs e)
		{
			RaiseEvent(new RoutedEventArgs(ValueEventHandler, false));
		}
		#endregion

		#region HELPER METHOD
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// No source argument is given, so RaiseEvent reports this Channel as the source.
			RaiseEvent(new RoutedEventArgs(EditSlotEvent));
		}

		private void ColorAnimationUsingKeyFrames_Completed(object sender, EventArgs e)
		{
			// When the alert animation finishes, the alert display goes back to green with the
			// localized no-alert text. The slot's own IsAlert and Alert are not touched here.
			alerts.Background = new SolidColorBrush(Colors.Green);
			alerts.Text = ConverterHelper.GetUIString("SLOTALERT_NOALERT");
		}
		private void VolumnControl_DragStart(object sender, RoutedEventArgs e)
		{
			RaiseEvent(new RoutedEventArgs(ValueEventStartHandler));
		}
		/// <summary>
		/// Decides once per pass how TX RF power is shown. OldTxRFPower holds the requested value,
		/// and newValue.TxRfPower is what the slot now reports. The steps run in order, and the
		/// first one that applies returns. A preset or edit change marks the setting pending and
		/// starts a grace period. An Off or Muted transmitter adopts the reported value. A running
		/// grace period is used up. While an edit or preset is in progress, nothing is judged.
		/// Otherwise a pending value is either confirmed or kept pending, and a value that is not
		/// pending simply follows the device.
		/// </summary>
		private void UpdateSyncTxRFPower(Channel channel, LorneDex.WS800.Model.Slot.Slot oldValue, LorneDex.WS800.Model.Slot.Slot newValue, 
									EnumToFriendlyNameConverter enumconverter, Style needToSyncColor, Style needToSyncBackgroundColor, Style syncedColor, Style isSyncBackgroundColor)
		{
			// The preset branch flags the setting only when the new value differs from both the
			// old slot's requested value and its reported value.
			if (channel.Slot.IsLoadedPreset)
			{
				if (!oldValue.OldTxRFPower.Equals(newValue.TxRfPower))
				{
					if (!oldValue.TxRfPower.Equals(newValue.TxRfPower))
					{
						channel.Slot.OldTxRFPower = newValue.TxRfPower;
						channel.txRF.Text = enumconverter.Convert(channel.Slot.OldTxRFPower, null, null, null).ToString();
						channel.Slot.NeedToSyncTxRFPower = true;
						channel.txRF.Style = needToSyncColor;
						channel.txRFParent.Style = needToSyncBackgroundColor;
						// Gives the device 25 passes of the shared TimeUpdates counter before a
						// mismatch is judged.
						channel.Slot.TimeUpdates = TIME_UPDATE;
						return;
					}
				}
			}
			// The edit branch compares only against the previous requested value and uses the
			// shorter grace of 15.
			if (channel.Slot.IsEdited)
			{
				if (!oldValue.OldTxRFPower.Equals(newValue.TxRfPower))
				{
					channel.Slot.OldTxRFPower = newValue.TxRfPower;
					channel.txRF.Text = enumconverter.Convert(channel.Slot.OldTxRFPower, null, null, null).ToString();
					channel.Slot.NeedToSyncTxRFPower = true;
					channel.txRF.Style = needToSyncColor;
					channel.txRFParent.Style = needToSyncBackgroundColor;
					channel.Slot.TimeUpdates = 15;
					return;
				}
			}
			// With the transmitter Off or Muted, the reported value becomes the requested one. A
			// pending flag therefore finds the values equal once the transmitter is active again.
			if (channel.Slot.TxStatus == TxStatus.Off || channel.Slot.TxStatus == TxStatus.Mute)
			{
				channel.Slot.OldTxRFPower = newValue.TxRfPower;
				return;
			}
			// The grace counter is shared by all settings; this method uses one count and waits.
			if (channel.Slot.TimeUpdates > 0)
			{
				channel.Slot.TimeUpdates--;
				return;
			}
			// An edit or preset load is still in progress, so the device value is not judged yet.
			if (channel.Slot.IsEdited || channel.Slot.IsLoadedPreset)
			{
				return;
			}
			if (channel.Slot.NeedToSyncTxRFPower)
			{
				// The device still reports something different: keep the pending styles and show
				// the requested value rather than the reported one.
				if (!channel.Slot.OldTxRFPower.Equals(newValue.TxRfPower))
				{
					channel.txRF.Style = needToSyncColor;
					channel.txRF.Text = enumconverter.Convert(channel.Slot.OldTxRFPower, null, null, null).ToString();
					channel.txRFParent.Style = needToSyncBackgroundColor;
					return;
				}
				// Tests > 1. From 25 this takes 24 matching passes, and the 25th turns the setting
				// synced. The settings that test > 0 need 25 passes and turn synced on the 26th.
				if (channel._statCountTXRFPower > 1)
				{
					--channel._statCountTXRFPower;
					return;
				}
				// Confirmed: apply synced styles, take the reported value as the new requested
				// value, and clear both the pending flag and the slot's alert.
				channel.txRF.Style = syncedColor;
				channel.txRFParent.Style = isSyncBackgroundColor;
				channel.Slot.OldTxRFPower = newValue.TxRfPower;
				channel.txRF.Text = enumconverter.Convert(channel.Slot.OldTxRFPower, null, null, null).ToString();
				channel.Slot.NeedToSyncTxRFPower = false;
				channel.Slot.IsAlert = false;
				channel.Slot.Alert = ConverterHelper.GetUIString("SLOTALERT_NOALERT");
			}
			else
			{
				// Nothing is pending, so the display follows whatever the slot reports.
				channel.txRF.Style = syncedColor;
				channel.txRFParent.Style = isSyncBackgroundColor;
				channel.Slot.OldTxRFPower = newValue.TxRfPower;
				channel.txRF.Text = enumconverter.Convert(channel.Slot.OldTxRFPower, null, null, null).ToString();
				channel.Slot.NeedToSyncTxRFPower = false;
			}
		}

		/// <summary>
		/// Follows the same steps as UpdateSyncTxRFPower for the low-cut setting. OldLowCut is the
		/// requested value, and _statCountLowCut is the confirmation count.
		/// </summary>
		private void UpdateSyncLowCut(Channel channel, LorneDex.WS800.Model.Slot.Slot oldValue, LorneDex.WS800.Model.Slot.Slot newValue,
									EnumToFriendlyNameConverter enumconverter, Style needToSyncColor, Style needToSyncBackgroundColor, Style syncedColor, Style isSyncBackgroundColor)
		{
			if (channel.Slot.IsLoadedPreset)
			{
				// Flagged only when the preset value differs from both the old requested value and
				// the old reported value.
				if (!oldValue.OldLowCut.Equals(newValue.LowCut))
				{
					if (!oldValue.LowCut.Equals(newValue.LowCut))
					{
						channel.Slot.OldLowCut = newValue.LowCut;
						channel.lowCut.Text = enumconverter.Convert(channel.Slot.OldLowCut, null, null, null).ToString();
						channel.Slot.NeedToSyncLowCut = true;
						channel.lowCut.Style = needToSyncColor;
						channel.lowCutParent.Style = needToSyncBackgroundColor;
						channel.Slot.TimeUpdates = TIME_UPDATE;
						return;
					}
				}
			}
			if (channel.Slot.IsEdited)
			{
				if (!oldValue.OldLowCut.Equals(newValue.LowCut))
				{
					channel.Slot.OldLowCut = newValue.LowCut;
					channel.lowCut.Text = enumconverter.Convert(channel.Slot.OldLowCut, null, null, null).ToString();
					channel.Slot.NeedToSyncLowCut = true;
					channel.lowCut.Style = needToSyncColor;
					channel.lowCutParent.Style = needToSyncBackgroundColor;
					channel.Slot.TimeUpdates = 15;
					return;
				}
			}
			if (channel.Slot.TxStatus == TxStatus.Off || channel.Slot.TxStatus == TxStatus.Mute)
			{
				channel.Slot.OldLowCut = newValue.LowCut;
				return;
			}
			if (channel.Slot.TimeUpdates > 0)
			{
				channel.Slot.TimeUpdates--;
				return;
			}
			if (channel.Slot.IsEdited || channel.Slot.IsLoadedPreset)
			{
				return;
			}
			if (channel.Slot.NeedToSyncLowCut)
			{
				// A mismatch keeps the setting pending and shows the requested low-cut value.
				if (!channel.Slot.OldLowCut.Equals(newValue.LowCut))
				{
					channel.lowCut.Style = needToSyncColor;
					channel.lowCut.Text = enumconverter.Convert(channel.Slot.OldLowCut, null, null, null).ToString();
					channel.lowCutParent.Style = needToSyncBackgroundColor;
					return;
				}
				// Tests > 1, like TX RF power: starting from 25, the 25th matching pass turns it
				// synced.
				if (channel._statCountLowCut > 1)
				{
					--channel._statCountLowCut;
					return;
				}
				channel.lowCut.Style = syncedColor;
				channel.lowCutParent.Style = isSyncBackgroundColor;
				channel.Slot.OldLowCut = newValue.LowCut;
				channel.lowCut.Text = enumconverter.Convert(channel.Slot.OldLowCut, null, null, null).ToString();
				channel.Slot.NeedToSyncLowCut = false;
				channel.Slot.IsAlert = false;
				channel.Slot.Alert = ConverterHelper.GetUIString("SLOTALERT_NOALERT");
			}
			else
			{
				channel.lowCut.Style = syncedColor;
				channel.lowCutParent.Style = isSyncBackgroundColor;
				channel.Slot.OldLowCut = newValue.LowCut;
				channel.lowCut.Text = enumconverter.Convert(channel.Slot.OldLowCut, null, null, null).ToString();
				channel.Slot.NeedToSyncLowCut = false;
			}
		}

		/// <summary>
		/// Follows the same steps as UpdateSyncTxRFPower for the power switch mode, with
		/// OldPowerSwitchMode as the requested value and _statePowerSwitchMode as the countdown.
		/// </summary>
		private void UpdateSyncPowerSwitchMode(Channel channel, LorneDex.WS800.Model.Slot.Slot oldValue, LorneDex.WS800.Model.Slot.Slot newValue,
									EnumToFriendlyNameConverter enumconverter, Style needToSyncColor, Style needToSyncBackgroundColor, Style syncedColor, Style isSyncBackgroundColor)
		{
			if (channel.Slot.IsLoadedPreset)
			{
				if (!oldValue.OldPowerSwitchMode.Equals(newValue.PowerSwitchMode))
				{
					if (!oldValue.PowerSwitchMode.Equals(newValue.PowerSwitchMode))
					{
						channel.Slot.OldPowerSwitchMode = newValue.PowerSwitchMode;
						channel.pwrSwitch.Text = enumconverter.Convert(channel.Slot.OldPowerSwitchMode, null, null, null).ToString();
						channel.Slot.NeedToSyncPowerSwitchMode = true;
						channel.pwrSwitch.Style = needToSyncColor;
						channel.pwrSwitchParent.Style = needToSyncBackgroundColor;
						channel.Slot.TimeUpdates = TIME_UPDATE;
						return;
					}
				}
			}
			if (channel.Slot.IsEdited)
			{
				if (!oldValue.OldPowerSwitchMode.Equals(newValue.PowerSwitchMode))
				{
					channel.Slot.OldPowerSwitchMode = newValue.PowerSwitchMode;
					channel.pwrSwitch.Text = enumconverter.Convert(channel.Slot.OldPowerSwitchMode, null, null, null).ToString();
					channel.Slot.NeedToSyncPowerSwitchMode = true;
					channel.pwrSwitch.Style = needToSyncColor;
					channel.pwrSwitchParent.Style = needToSyncBackgroundColor;
					channel.Slot.TimeUpdates = 15;
					return;
				}
			}
			if (channel.Slot.TxStatus == TxStatus.Off || channel.Slot.TxStatus == TxStatus.Mute)
			{
				channel.Slot.OldPowerSwitchMode = newValue.PowerSwitchMode;
				channel.Slot.OldPowerSwitchMode = newValue.PowerSwitchMode;
				return;
			}
			if (channel.Slot.TimeUpdates > 0)
			{
				channel.Slot.TimeUpdates--;
				return;
			}
			if (channel.Slot.IsEdited || channel.Slot.IsLoadedPreset)
			{
				return;
			}
			if (channel.Slot.NeedToSyncPowerSwitchMode)
			{
				if (!channel.Slot.OldPowerSwitchMode.Equals(newValue.PowerSwitchMode))
				{
					channel.pwrSwitch.Style = needToSyncColor;
					channel.pwrSwitch.Text = enumconverter.Convert(channel.Slot.OldPowerSwitchMode, null, null, null).ToString();
					channel.pwrSwitchParent.Style = needToSyncBackgroundColor;
					return;
				}
				// Tests > 0. From 25 the count reaches 0 after 25 matching passes, and the 26th
				// turns synced. From the initial 0, the first matching pass does.
				if (channel._statePowerSwitchMode > 0)
				{
					--channel._statePowerSwitchMode;
					return;
				}
				channel.pwrSwitch.Style = syncedColor;
				channel.pwrSwitchParent.Style = isSyncBackgroundColor;
				channel.Slot.OldPowerSwitchMode = newValue.PowerSwitchMode;
				channel.pwrSwitch.Text = enumconverter.Convert(channel.Slot.OldPowerSwitchMode, null, null, null).ToString();
				channel.Slot.NeedToSyncPowerSwitchMode = false;
				channel.Slot.IsAlert = false;
				channel.Slot.Alert = ConverterHelper.GetUIString("SLOTALERT_NOALERT");
			}
			else
			{
				channel.pwrSwitch.Style = syncedColor;
				channel.pwrSwitchParent.Style = isSyncBackgroundColor;
				channel.Slot.OldPowerSwitchMode = newValue.PowerSwitchMode;
				channel.pwrSwitch.Text = enumconverter.Convert(channel.Slot.OldPowerSwitchMode, null, null, null).ToString();
				channel.Slot.NeedToSyncPowerSwitchMode = false;
			}
		}

		/// <summary>
		/// Handles the transmitter lock the same way as UpdateSyncTxRFPower, with three
		/// differences. Boundary and Podium transmitters are skipped entirely, so their lock
		/// display is not updated here. The preset branch compares the old slot's reported lock and
		/// does not return. The countdown uses if/else instead of returning, which has the same
		/// effect.
		/// </summary>
		private void UpdateSyncTxLock(Channel channel, LorneDex.WS800.Model.Slot.Slot oldValue, LorneDex.WS800.Model.Slot.Slot newValue,
									EnumToFriendlyNameConverter enumconverter, Style needToSyncColor, Style needToSyncBackgroundColor, Style syncedColor, Style isSyncBackgroundColor)
		{
			if (channel.Slot.TxType == TransmiterType.Boundary || channel.Slot.TxType == TransmiterType.Podium)
			{
				return;
			}
			// No return here. When it fires, it sets TimeUpdates to 25, and unless the edit branch
			// or an Off/Muted transmitter returns first, the grace step below lowers it to 24 in
			// this same call.
			if (channel.Slot.IsLoadedPreset)
			{
				if (!oldValue.TxLock.Equals(newValue.TxLock))
				{
					channel.Slot.OldTxLock = newValue.TxLock;
					channel.txLock.Text = enumconverter.Convert(channel.Slot.OldTxLock, null, null, null).ToString();
					channel.Slot.NeedToSyncTxLock = true;
					channel.txLock.Style = needToSyncColor;
					channel.txLockParent.Style = needToSyncBackgroundColor;
					channel.Slot.TimeUpdates = TIME_UPDATE;
				}
			}
			if (channel.Slot.IsEdited)
			{
				if (!oldValue.OldTxLock.Equals(newValue.TxLock))
				{
					channel.Slot.OldTxLock = newValue.TxLock;
					channel.txLock.Text = enumconverter.Convert(channel.Slot.OldTxLock, null, null, null).ToString();
					channel.Slot.NeedToSyncTxLock = true;
					channel.txLock.Style = needToSyncColor;
					channel.txLockParent.Style = needToSyncBackgroundColor;
					channel.Slot.TimeUpdates = 15;
					return;
				}
			}
			if (channel.Slot.TxStatus == TxStatus.Off || channel.Slot.TxStatus == TxStatus.Mute)
			{
				channel.Slot.OldTxLock = newValue.TxLock;
				return;
			}
			if (channel.Slot.TimeUpdates > 0)
			{
				channel.Slot.TimeUpdates--;
				return;
			}
			if (channel.Slot.IsEdited || channel.Slot.IsLoadedPreset)
			{
				return;
			}
			if (channel.Slot.NeedToSyncTxLock)
			{
				if (!channel.Slot.OldTxLock.Equals(newValue.TxLock))
				{
					channel.txLock.Style = needToSyncColor;
					channel.txLock.Text = enumconverter.Convert(channel.Slot.OldTxLock, null, null, null).ToString();
					channel.txLockParent.Style = needToSyncBackgroundColor;
					return;
				}
				// Tests > 0: from 25, the 26th matching pass turns it synced.
				if (channel._stateCountTxLock > 0)
				{
					--channel._stateCountTxLock;
				}
				else
				{
					channel.txLock.Style = syncedColor;
					channel.txLockParent.Style = isSyncBackgroundColor;
					channel.Slot.OldTxLock = newValue.TxLock;
					channel.txLock.Text = enumconverter.Convert(channel.Slot.OldTxLock, null, null, null).ToString();
					channel.Slot.NeedToSyncTxLock = false;
					channel.Slot.IsAlert = false;
					channel.Slot.Alert = ConverterHelper.GetUIString("SLOTALERT_NOALERT");
				}
			}
			else
			{
				channel.txLock.Style = syncedColor;
				channel.txLockParent.Style = isSyncBackgroundColor;
				channel.Slot.OldTxLock = newValue.TxLock;
				channel.txLock.Text = enumconverter.Convert(channel.Slot.OldTxLock, null, null, null).ToString();
				channel.Slot.NeedToSyncTxLock = false;
			}
		}

		/// <summary>
		/// Follows the same steps as UpdateSyncTxRFPower for the RF standby mode, with
		/// OldRFStandbyMode as the requested value and _statCountRfStandbyMode as the countdown.
		/// </summary>
		private void UpdateSyncRFStanbyMode(Channel channel, LorneDex.WS800.Model.Slot.Slot oldValue, LorneDex.WS800.Model.Slot.Slot newValue,
									EnumToFriendlyNameConverter enumconverter, Style needToSyncColor, Style needToSyncBackgroundColor, Style syncedColor, Style isSyncBackgroundColor)
		{
			if (channel.Slot.IsLoadedPreset)
			{
				if (!oldValue.OldRFStandbyMode.Equals(newValue.StandbyMode))
				{
					if (!oldValue.StandbyMode.Equals(newValue.StandbyMode))
					{
						channel.Slot.OldRFStandbyMode = newValue.StandbyMode;
						channel.standbyMode.Text = enumconverter.Convert(channel.Slot.OldRFStandbyMode, null, null, null).ToString();
						channel.Slot.NeedToSyncRFStandbyMode = true;
						channel.standbyMode.Style = needToSyncColor;
						channel.standbyModeParent.Style = needToSyncBackgroundColor;
						channel.Slot.TimeUpdates = TIME_UPDATE;
						return;
					}
				}
			}
			if (channel.Slot.IsEdited)
			{
				if (!oldValue.OldRFStandbyMode.Equals(newValue.StandbyMode))
				{
					channel.Slot.OldRFStandbyMode = newValue.StandbyMode;
					channel.standbyMode.Text = enumconverter.Convert(channel.Slot.OldRFStandbyMode, null, null, null).ToString();
					channel.Slot.NeedToSyncRFStandbyMode = true;
					channel.standbyMode.Style = needToSyncColor;
					channel.standbyModeParent.Style = needToSyncBackgroundColor;
					channel.Slot.TimeUpdates = 15;
					return;
				}
			}
			if (channel.Slot.TxStatus == TxStatus.Off || channel.Slot.TxStatus == TxStatus.Mute)
			{
				channel.Slot.OldRFStandbyMode = newValue.StandbyMode;
				return;
			}

			if (channel.Slot.TimeUpdates > 0)
			{
				channel.Slot.TimeUpdates--;
				return;
			}
			if (channel.Slot.IsEdited || channel.Slot.IsLoadedPreset)
			{
				return;
			}
			if (channel.Slot.NeedToSyncRFStandbyMode)
			{
				if (!channel.Slot.OldRFStandbyMode.Equals(newValue.StandbyMode))
				{
					channel.standbyMode.Style = needToSyncColor;
					channel.standbyMode.Text = enumconverter.Convert(channel.Slot.OldRFStandbyMode, null, null, null).ToString();
					channel.standbyModeParent.Style = needToSyncBackgroundColor;
					return;
				}
				// Tests > 0: from 25, the 26th matching pass turns it synced.
				if (channel._statCountRfStandbyMode > 0)
				{
					--channel._statCountRfStandbyMode;
					return;
				}
				channel.standbyMode.Style = syncedColor;
				channel.standbyModeParent.Style = isSyncBackgroundColor;
				channel.Slot.OldRFStandbyMode = newValue.StandbyMode;
				channel.standbyMode.Text = enumconverter.Convert(channel.Slot.OldRFStandbyMode, null, null, null).ToString();
				channel.Slot.NeedToSyncRFStandbyMode = false;
				channel.Slot.IsAlert = false;
				channel.Slot.Alert = ConverterHelper.GetUIString("SLOTALERT_NOALERT");
			}
			else
			{
				channel.standbyMode.Style = syncedColor;
				channel.standbyModeParent.Style = isSyncBackgroundColor;
				channel.Slot.OldRFStandbyMode = newValue.StandbyMode;
				channel.standbyMode.Text = enumconverter.Convert(channel.Slot.OldRFStandbyMode, null, null, null).ToString();
				channel.Slot.NeedToSyncRFStandbyMode = false;
			}
		}

		/// <summary>
		/// Button mode changes are flagged by the preset and edit branches only for transmitter
		/// types other than HandHeld and Bodypack. For those two types, a setting that is not
		/// already pending just follows the reported value.
		/// </summary>
		private void UpdateSyncButtonMode(Channel channel, LorneDex.WS800.Model.Slot.Slot oldValue, LorneDex.WS800.Model.Slot.Slot newValue,
									EnumToFriendlyNameConverter enumconverter, Style needToSyncColor, Style needToSyncBackgroundColor, Style syncedColor, Style isSyncBackgroundColor)
		{
			// Compares the old slot's reported ButtonMode and does not return. As with TxLock, the
			// 25 written here is normally reduced to 24 by the grace step in the same call.
			if (channel.Slot.IsLoadedPreset)
			{
				if (!oldValue.ButtonMode.Equals(newValue.ButtonMode) && channel.Slot.TxType != TransmiterType.HandHeld && channel.Slot.TxType != TransmiterType.Bodypack)
				{
					channel.Slot.OldTXButtonMode = newValue.ButtonMode;
					channel.btnMode.Text = enumconverter.Convert(channel.Slot.OldTXButtonMode, null, null, null).ToString();
					channel.Slot.NeedToSyncButtonMode = true;
					channel.btnMode.Style = needToSyncColor;
					channel.btnModeParent.Style = needToSyncBackgroundColor;
					channel.Slot.TimeUpdates = TIME_UPDATE;
				}
			}
			if (channel.Slot.IsEdited)
			{
				if (!oldValue.OldTXButtonMode.Equals(newValue.ButtonMode) && channel.Slot.TxType != TransmiterType.HandHeld && channel.Slot.TxType != TransmiterType.Bodypack)
				{
					channel.Slot.OldTXButtonMode = newValue.ButtonMode;
					channel.btnMode.Text = enumconverter.Convert(channel.Slot.OldTXButtonMode, null, null, null).ToString();
					channel.Slot.NeedToSyncButtonMode = true;
					channel.btnMode.Style = needToSyncColor;
					channel.btnModeParent.Style = needToSyncBackgroundColor;
					channel.Slot.TimeUpdates = 15;
					return;
				}
			}
			if (channel.Slot.TxStatus == TxStatus.Off || channel.Slot.TxStatus == TxStatus.Mute)
			{
				channel.Slot.OldTXButtonMode = newValue.ButtonMode;
				return;
			}
			if (channel.Slot.TimeUpdates > 0)
			{
				channel.Slot.TimeUpdates--;
				return;
			}
			if (channel.Slot.IsEdited || channel.Slot.IsLoadedPreset)
			{
				return;
			}
			if (channel.Slot.NeedToSyncButtonMode)
			{
				// Still different from the device: keep the requested button mode visible in
				// pending style.
				if(!channel.Slot.OldTXButtonMode.Equals(newValue.ButtonMode))
				{
					channel.btnMode.Style = needToSyncColor;
					channel.btnMode.Text = enumconverter.Convert(channel.Slot.OldTXButtonMode, null, null, null).ToString();
					channel.btnModeParent.Style = needToSyncBackgroundColor;
					return;
				}
				// Tests > 0: from 25, the 26th matching pass turns it synced.
				if (channel._stateButtonMode > 0)
				{
					--channel._stateButtonMode;
					return;
				}
				channel.btnMode.Style = syncedColor;
				channel.btnModeParent.Style = isSyncBackgroundColor;
				channel.Slot.OldTXButtonMode = newValue.ButtonMode;
				channel.btnMode.Text = enumconverter.Convert(channel.Slot.OldTXButtonMode, null, null, null).ToString();
				channel.Slot.NeedToSyncButtonMode = false;
				channel.Slot.IsAlert = false;
				channel.Slot.Alert = ConverterHelper.GetUIString("SLOTALERT_NOALERT");
			}
			else
			{
				channel.btnMode.Style = syncedColor;
				channel.btnModeParent.Style = isSyncBackgroundColor;
				channel.Slot.OldTXButtonMode = newValue.ButtonMode;
				channel.btnMode.Text = enumconverter.Convert(channel.Slot.OldTXButtonMode, null, null, null).ToString();
				channel.Slot.NeedToSyncButtonMode = false;
			}
		}

		/// <summary>
		/// Compares the previous and new slot across ten settings. A changed setting gets the
		/// pending styles and sets Sync to NeedToSync, and for most settings the new value is
		/// recorded as requested. An unchanged setting is shown synced only if the incoming slot
		/// arrived SyncOK; otherwise its current style stays. This method never sets Sync back to
		/// SyncOK, and unlike the online path it changes no text.
		/// </summary>
		private void UpdateSyncStatusOfflineMode(Channel channel, LorneDex.WS800.Model.Slot.Slot oldValue, LorneDex.WS800.Model.Slot.Slot newValue, 
												 Style needToSyncColor, Style needToSyncBackgroundColor, Style syncedColor, Style isSyncBackgroundColor, bool isSynced)
		{
			// The first slot ever assigned has no previous slot, so it changes no styles here.
			if (oldValue == null || newValue == null)
			{
				return;
			}
			// Name and channel number changes mark the slot pending but record no requested value.
			if (!oldValue.Name.Equals(newValue.Name))
			{
				channel.slotName.Style = needToSyncColor;
				channel.slotNameParent.Style = needToSyncBackgroundColor;
				channel.Slot.Sync = SyncStatus.NeedToSync;
			}
			else if (isSynced)
			{
				channel.slotName.Style = syncedColor;
				channel.slotNameParent.Style = isSyncBackgroundColor;
			}
			if (oldValue.RfChannel.ChannelNumber != newValue.RfChannel.ChannelNumber)
			{
				channel.channelNumber.Style = needToSyncColor;
				channel.channelNumberParent.Style = needToSyncBackgroundColor;
				channel.Slot.Sync = SyncStatus.NeedToSync;
			}
			else if (isSynced)
			{
				channel.channelNumber.Style = syncedColor;
				channel.channelNumberParent.Style = isSyncBackgroundColor;
			}
			// Gain and pad share one display, so a change in either one marks it. Only the gain is
			// recorded as the requested value here.
			if (!oldValue.TxPreampGain.Equals(newValue.TxPreampGain) 
			|| !oldValue.Pad.Equals(newValue.Pad))
			{
				channel.txGain.Style = needToSyncColor;
				channel.txGainParent.Style = needToSyncBackgroundColor;
				channel.Slot.Sync = SyncStatus.NeedToSync;
				channel.Slot.OldTxPreampGain = newValue.TxPreampGain;
			}
			else if (isSynced)
			{
				channel.txGain.Style = syncedColor;
				channel.txGainParent.Style = isSyncBackgroundColor;
			}
			if (!oldValue.LowCut.Equals(newValue.LowCut))
			{
				channel.lowCut.Style = needToSyncColor;
				channel.lowCutParent.Style = needToSyncBackgroundColor;
				channel.Slot.Sync = SyncStatus.NeedToSync;
				channel.Slot.OldLowCut = newValue.LowCut;
			}
			else if (isSynced)
			{
				channel.lowCut.Style = syncedColor;
				channel.lowCutParent.Style = isSyncBackgroundColor;
			}
			if (!oldValue.TxRfPower.Equals(newValue.TxRfPower))
			{
				channel.txRF.Style = needToSyncColor;
				channel.txRFParent.Style = needToSyncBackgroundColor;
				channel.Slot.Sync = SyncStatus.NeedToSync;
				channel.Slot.OldTxRFPower = newValue.TxRfPower;
			}
			else if (isSynced)
			{
				channel.txRF.Style = syncedColor;
				channel.txRFParent.Style = isSyncBackgroundColor;
			}
			if (!oldValue.PowerSwitchMode.Equals(newValue.PowerSwitchMode))
			{
				channel.pwrSwitch.Style = needToSyncColor;
				channel.pwrSwitchParent.Style = needToSyncBackgroundColor;
				channel.Slot.Sync = SyncStatus.NeedToSync;
				channel.Slot.OldPowerSwitchMode = newValue.PowerSwitchMode;
			}
			else if (isSynced)
			{
				channel.pwrSwitch.Style = syncedColor;
				channel.pwrSwitchParent.Style = isSyncBackgroundColor;
			}
			if (!oldValue.ButtonMode.Equals(newValue.ButtonMode))
			{
				channel.btnMode.Style = needToSyncColor;
				channel.btnModeParent.Style = needToSyncBackgroundColor;
				channel.Slot.Sync = SyncStatus.NeedToSync;
				channel.Slot.OldTXButtonMode = newValue.ButtonMode;
			}
			else if (isSynced)
			{
				channel.btnMode.Style = syncedColor;
				channel.btnModeParent.Style = isSyncBackgroundColor;
			}
			if (!oldValue.TxLock.Equals(newValue.TxLock))
			{
				channel.txLock.Style = needToSyncColor;
				channel.txLockParent.Style = needToSyncBackgroundColor;
				channel.Slot.Sync = SyncStatus.NeedToSync;
				channel.Slot.OldTxLock = newValue.TxLock;
			}
			else if (isSynced)
			{
				channel.txLock.Style = syncedColor;
				channel.txLockParent.Style = isSyncBackgroundColor;
			}
			// Mute mode is compared only here; the online branch has no method for it, and no
			// requested value is recorded.
			if (!oldValue.MuteMode.Equals(newValue.MuteMode))
			{
				channel.muteMode.Style = needToSyncColor;
				channel.muteModeParent.Style = needToSyncBackgroundColor;
				channel.Slot.Sync = SyncStatus.NeedToSync;
			}
			else if (isSynced)
			{
				channel.muteMode.Style = syncedColor;
				channel.muteModeParent.Style = isSyncBackgroundColor;
			}
			if (!oldValue.StandbyMode.Equals(newValue.StandbyMode))
			{
				channel.standbyMode.Style = needToSyncColor;
				channel.standbyModeParent.Style = needToSyncBackgroundColor;
				channel.Slot.Sync = SyncStatus.NeedToSync;
				channel.Slot.OldRFStandbyMode = newValue.StandbyMode;
			}
			else if (isSynced)
			{
				channel.standbyMode.Style = syncedColor;
				channel.standbyModeParent.Style = isSyncBackgroundColor;
			}
		}

		/// <summary>
		/// Name has no grace period or countdown. The current name is compared with OldName in two
		/// cases: on an edit that changed the name, even with the transmitter Off, and on every
		/// pass while NeedToSynName is set and the transmitter is neither Off nor Muted. Equal
		/// names mean synced and clear the flag; different names mean pending. The flag is written
		/// on newValue, which is the same object as channel.Slot. This method never updates
		/// OldName.
		/// </summary>
		private void UpdateSyncName(Channel channel, LorneDex.WS800.Model.Slot.Slot oldValue, LorneDex.WS800.Model.Slot.Slot newValue, 
									EnumToFriendlyNameConverter enumconverter, Style needToSyncColor, Style needToSyncBackgroundColor, Style syncedColor, Style isSyncBackgroundColor)
		{
			if (channel.Slot.IsEdited && !oldValue.Name.Equals(newValue.Name))
			{
				if (channel.Slot.Name.Equals(channel.Slot.OldName))
				{
					channel.slotName.Style = syncedColor;
					channel.slotNameParent.Style = isSyncBackgroundColor;
					newValue.NeedToSynName = false;
				}
				else
				{
					channel.slotName.Style = needToSyncColor;
					channel.slotNameParent.Style = needToSyncBackgroundColor;
					newValue.NeedToSynName = true;
				}
				return;
			}
			if (channel.Slot.TxStatus == TxStatus.Off || channel.Slot.TxStatus == TxStatus.Mute)
			{
				return;
			}
			if (channel.Slot.NeedToSynName)
			{
				if (channel.Slot.Name.Equals(channel.Slot.OldName))
				{
					channel.slotName.Style = syncedColor;
					channel.slotNameParent.Style = isSyncBackgroundColor;
					newValue.NeedToSynName = false;
				}
				else
				{
					channel.slotName.Style = needToSyncColor;
					channel.slotNameParent.Style = needToSyncBackgroundColor;
					newValue.NeedToSynName = true;
				}
			}
		}

		/// <summary>
		/// Channel number shows no text and does not use the shared grace counter; a preset or edit
		/// change only marks it pending. Once pending, the flag is cleared after its own countdown
		/// without comparing values again. A preset change leaves the count unchanged, so if it is
		/// 0, the next pass already clears the flag.
		/// </summary>
		private void UpdateSyncChannelNumber(Channel channel, LorneDex.WS800.Model.Slot.Slot oldValue, LorneDex.WS800.Model.Slot.Slot newValue, 
									EnumToFriendlyNameConverter enumconverter, Style needToSyncColor, Style needToSyncBackgroundColor, Style syncedColor, Style isSyncBackgroundColor)
		{
			if (channel.Slot.IsLoadedPreset)
			{
				if (!oldValue.RfChannel.ChannelNumber.Equals(newValue.RfChannel.ChannelNumber))
				{
					channel.channelNumber.Style = needToSyncColor;
					channel.channelNumberParent.Style = needToSyncBackgroundColor;
					newValue.NeedToSyncChannelNumber = true;
					return;
				}
			}
			if (channel.Slot.IsEdited)
			{
				if (!oldValue.RfChannel.ChannelNumber.Equals(newValue.RfChannel.ChannelNumber))
				{
					channel.channelNumber.Style = needToSyncColor;
					channel.channelNumberParent.Style = needToSyncBackgroundColor;
					newValue.NeedToSyncChannelNumber = true;
					// For example, the next three passes take the count from 3 to 0, and the
					// fourth clears the flag.
					_stateCountChannelChange = 3;
					return;
				}
			}
			if (channel.Slot.NeedToSyncChannelNumber)
			{
				if (_stateCountChannelChange > 0)
				{
					--_stateCountChannelChange;
				}
				else
				{
					// Here only an Off transmitter delays confirmation; Muted does not.
					if (channel.Slot.TxStatus != TxStatus.Off)
					{
						channel.channelNumber.Style = syncedColor;
						channel.channelNumberParent.Style = isSyncBackgroundColor;
						newValue.NeedToSyncChannelNumber = false;
                    }
				}
			}
		}

		/// <summary>
		/// Gain and pad are handled as one setting. A difference in either marks it pending, and
		/// both are recorded as requested values. The text comes from TxGainConverter, given the
		/// requested gain and newValue.OldPad; since newValue is channel.Slot, that pad has just
		/// been set. The preset branch does not return, so the 25 it writes is normally lowered to
		/// 24 by the grace step in the same call. After that, the steps follow UpdateSyncTxRFPower.
		/// </summary>
		private void UpdateSyncTXGain(Channel channel, LorneDex.WS800.Model.Slot.Slot oldValue, LorneDex.WS800.Model.Slot.Slot newValue, 
									TxGainConverter enumconverter, Style needToSyncColor, Style needToSyncBackgroundColor, Style syncedColor, Style isSyncBackgroundColor)
		{
			if (channel.Slot.IsLoadedPreset)
			{
				if (!oldValue.TxPreampGain.Equals(newValue.TxPreampGain) 
				|| !oldValue.Pad.Equals(newValue.Pad))
				{
					channel.Slot.OldTxPreampGain = newValue.TxPreampGain;
					channel.Slot.OldPad = newValue.Pad;
					channel.txGain.Text = enumconverter.Convert(new object[]
					{
						channel.Slot.OldTxPreampGain,
						newValue.OldPad
					}, null, null, null).ToString();
					channel.Slot.NeedToSyncTxPreampGain = true;
					channel.txGain.Style = needToSyncColor;
					channel.txGainParent.Style = needToSyncBackgroundColor;
					channel.Slot.TimeUpdates = TIME_UPDATE;
				}
			}
			if (channel.Slot.IsEdited)
			{
				if (!oldValue.OldTxPreampGain.Equals(newValue.TxPreampGain) 
				|| !oldValue.OldPad.Equals(newValue.Pad))
				{
					channel.Slot.OldTxPreampGain = newValue.TxPreampGain;
					channel.Slot.OldPad = newValue.Pad;
					channel.txGain.Text = enumconverter.Convert(new object[]
					{
						channel.Slot.OldTxPreampGain,
						newValue.OldPad
					}, null, null, null).ToString();
					channel.Slot.NeedToSyncTxPreampGain = true;
					channel.txGain.Style = needToSyncColor;
					channel.txGainParent.Style = needToSyncBackgroundColor;
					channel.Slot.TimeUpdates = 15;
					return;
				}
			}
			// An Off or Muted transmitter adopts both the reported gain and the reported pad as
			// requested values.
			if (channel.Slot.TxStatus == TxStatus.Off || channel.Slot.TxStatus == TxStatus.Mute)
			{
				channel.Slot.OldTxPreampGain = newValue.TxPreampGain;
				channel.Slot.OldPad = newValue.Pad;
				return;
			}
			if (channel.Slot.TimeUpdates > 0)
			{
				channel.Slot.TimeUpdates--;
				return;
			}
			if (channel.Slot.IsEdited || channel.Slot.IsLoadedPreset)
			{
				return;
			}
			if (channel.Slot.NeedToSyncTxPreampGain)
			{
				// Either value still differing from the device keeps the gain display pending.
				if (!channel.Slot.OldTxPreampGain.Equals(newValue.TxPreampGain) 
				|| !channel.Slot.OldPad.Equals(newValue.Pad))
				{
					channel.txGain.Style = needToSyncColor;
					channel.txGain.Text = enumconverter.Convert(new object[]
					{
						channel.Slot.OldTxPreampGain,
						newValue.OldPad
					}, null, null, null).ToString();
					channel.txGainParent.Style = needToSyncBackgroundColor;
					return;
				}
				// Tests > 0: from 25, the 26th matching pass turns it synced.
				if (channel._statCountPreampGain > 0)
				{
					--channel._statCountPreampGain;
					return;
				}
				channel.txGain.Style = syncedColor;
				channel.txGainParent.Style = isSyncBackgroundColor;
				channel.Slot.OldTxPreampGain = newValue.TxPreampGain;
				channel.Slot.OldPad = newValue.Pad;
				channel.txGain.Text = enumconverter.Convert(new object[]
				{
					channel.Slot.OldTxPreampGain,
					newValue.OldPad
				}, null, null, null).ToString();
				channel.Slot.NeedToSyncTxPreampGain = false;
				channel.Slot.IsAlert = false;
				channel.Slot.Alert = ConverterHelper.GetUIString("SLOTALERT_NOALERT");
			}
			else
			{
				channel.txGain.Style = syncedColor;
				channel.txGainParent.Style = isSyncBackgroundColor;
				channel.Slot.OldTxPreampGain = newValue.TxPreampGain;
				channel.Slot.OldPad = newValue.Pad;
				channel.txGain.Text = enumconverter.Convert(new object[]
				{
					channel.Slot.OldTxPreampGain,
					newValue.OldPad
				}, null, null, null).ToString();
				channel.Slot.NeedToSyncTxPreampGain = false;
			}
		}
		#endregion
	}
}
