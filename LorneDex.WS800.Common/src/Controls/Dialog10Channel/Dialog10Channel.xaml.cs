/*
 * Displays one Slot and colours each of its settings by whether it still needs syncing. Assigning
 * the Slot dependency property first runs SlotDataValidator as the coercion step, then
 * SlotDataChanged. SlotDataChanged resets ChannelBackgroundColor and branches on the slot's online
 * mode: offline it compares every field of the old and new slot, online it only tracks the channel
 * number and derives the slot's Sync status from it. The update methods share static styles and
 * converters that each constructor reloads, and they keep per-field state on the slot itself: an
 * Old* value, a NeedToSync* flag, and the IsAlert/Alert pair. Handlers for child-control events
 * and animation completions re-raise them as bubbling routed events for an ancestor to handle.
 */
using LorneDex.WS800.Common.Converter;
using LorneDex.WS800.Model.Slot;
using log4net;
using System;
using System.Windows;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using LorneDex.WS800.Common.Helper;

namespace LorneDex.WS800.Common.Controls.Dialog10Channel
{
    /// <summary>
    /// Interaction logic for Dialog10Channel.xaml
    /// </summary>
    public partial class Dialog10Channel : UserControl
    {
        /// <summary>
        /// log4net logger named after this class; the shown code uses it only to record exceptions
        /// caught in SlotDataChanged.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Bubbling routed event raised once the alert storyboard completes and the slot's alert
        /// has been cleared. The CLR event below only forwards handlers to AddHandler and
        /// RemoveHandler, so ancestors may also attach through this routed event field.
        /// </summary>
        public static readonly RoutedEvent UpdateGUINoAlertHandler = EventManager.RegisterRoutedEvent("UpdateGUINoAlert", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Dialog10Channel));        
        public event RoutedEventHandler UpdateGUINoAlert
        {
            add { AddHandler(UpdateGUINoAlertHandler, value); }
            remove { RemoveHandler(UpdateGUINoAlertHandler, value); }
        }
        /// <summary>
        /// Bubbling event raised by Button_Click without a source argument, unlike the volume
        /// events that pass a boolean source.
        /// </summary>
        public static readonly RoutedEvent EditSlotEvent = EventManager.RegisterRoutedEvent("EditSlot", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Dialog10Channel));
        public event RoutedEventHandler EditSlot
        {
            add { AddHandler(EditSlotEvent, value); }
            remove { RemoveHandler(EditSlotEvent, value); }

        }
        /// <summary>
        /// Bubbling mute event. The boolean handed to RoutedEventArgs as the source is true when
        /// MainVolumn raised it and false when HPVolumn did, which lets a listener tell the two
        /// controls apart.
        /// </summary>
        public static readonly RoutedEvent MuteEventHandler = EventManager.RegisterRoutedEvent("MuteEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Dialog10Channel));
        public event RoutedEventHandler MuteEvent
        {
            add { AddHandler(MuteEventHandler, value); }
            remove { RemoveHandler(MuteEventHandler, value); }

        }
        /// <summary>
        /// Bubbling event for a volume value change. It uses the same source convention as
        /// MuteEvent: true for the main control, false for the HP one.
        /// </summary>
        public static readonly RoutedEvent ValueEventHandler = EventManager.RegisterRoutedEvent("ValueEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Dialog10Channel));
        public event RoutedEventHandler ValueEvent
        {
            add { AddHandler(ValueEventHandler, value); }
            remove { RemoveHandler(ValueEventHandler, value); }

        }

        /// <summary>
        /// Bubbling event raised from VolumnControl_DragStart with no source flag, so it does not
        /// say which volume control started dragging.
        /// </summary>
        public static readonly RoutedEvent ValueEventStartHandler = EventManager.RegisterRoutedEvent("ValueEventStart", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Dialog10Channel));
        public event RoutedEventHandler ValueEventStart
        {
            add { AddHandler(ValueEventStartHandler, value); }
            remove { RemoveHandler(ValueEventStartHandler, value); }
        }

        /// <summary>
        /// Bubbling event that SendGetSyncEvent raises with false as its source.
        /// </summary>
        public static readonly RoutedEvent EventGetSyncHandler = EventManager.RegisterRoutedEvent("EventGetSync", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Dialog10Channel));
        public event RoutedEventHandler EventGetSync
        {
            add { AddHandler(EventGetSyncHandler, value); }
            remove { RemoveHandler(EventGetSyncHandler, value); }

        }

        /// <summary>
        /// These styles and converters are static, so every instance shares them. Each constructor
        /// reloads them from its own resources, and the most recently constructed control decides
        /// what all instances use.
        /// </summary>
        private static Style needToSyncColor;
        private static Style needToSyncBackgroundColor;
        private static Style isSyncBackgroundColor;
        private static Style syncedColor;
        private static EnumToFriendlyNameConverter enumconverter;
        private static TxGainRenlatoConverter txGainConverter;
        /// <summary>
        /// Channel-number background style passed to UpdateSyncChannelNumber in online mode; the
        /// offline path uses isSyncBackgroundColor for the channel number instead.
        /// </summary>
        private static Style isSyncBackgroundColorChannel;

        /// <summary>
        /// InitializeComponent must run before the lookups so that FindResource can see the
        /// resources declared in the XAML. FindResource throws when a key is missing, which aborts
        /// construction.
        /// </summary>
        public Dialog10Channel()
        {
            InitializeComponent();
            needToSyncColor = (Style)this.FindResource("NeedToSyncColor");
            needToSyncBackgroundColor = (Style)this.FindResource("NeedToSyncBackground");
            isSyncBackgroundColor = (Style)this.FindResource("IsSyncBackground");
            isSyncBackgroundColorChannel = (Style)this.FindResource("IsSyncBackgroundChannel");
            syncedColor = (Style)this.FindResource("SyncOKColor");
            enumconverter = new EnumToFriendlyNameConverter();
            txGainConverter = new TxGainRenlatoConverter();

        }

        /// <summary>
        /// Runs when the alert storyboard ends. It clears the slot's alert flag and sets its alert
        /// text to the localized no-alert string, then raises UpdateGUINoAlert with false as the
        /// source.
        /// </summary>
        private void Storyboard_Completed(object sender, EventArgs e)
        {
            Slot.IsAlert = false;
            Slot.Alert = ConverterHelper.GetUIString("SLOTALERT_NOALERT");
            RaiseEvent(new RoutedEventArgs(UpdateGUINoAlertHandler, false));
        }

        /// <summary>
        /// Registers SlotDataChanged as the change callback and SlotDataValidator as the coercion
        /// callback, so every assigned slot is coerced first and the change handler sees the
        /// coerced slot as NewValue. No default value is given, so the first assignment arrives
        /// with a null OldValue.
        /// </summary>
        public static readonly DependencyProperty SlotProperty = DependencyProperty.Register("Slot", typeof(LorneDex.WS800.Model.Slot.Slot), typeof(Dialog10Channel), new FrameworkPropertyMetadata(SlotDataChanged, SlotDataValidator));
        public LorneDex.WS800.Model.Slot.Slot Slot
        {
            get
            {
                return (LorneDex.WS800.Model.Slot.Slot)this.GetValue(SlotProperty);
            }
            set
            {
                this.SetValue(SlotProperty, value);
            }
        }

        /// <summary>
        /// Plain CLR property with no change notification, holding a colour as a hex string.
        /// SlotDataChanged resets it to "#e3e3e3" on every slot change, and the offline update may
        /// switch it to "#FF465561" when the channel number changed.
        /// </summary>
        public String ChannelBackgroundColor { get; set; }

        /// <summary>
        /// Static change callback for Slot: d is the control whose property changed, and the old
        /// and new slots come from the event args.
        /// </summary>
        private static void SlotDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {

                var channel = d as Dialog10Channel;
                Model.Slot.Slot oldValue = e.OldValue as Model.Slot.Slot;
                Model.Slot.Slot newValue = e.NewValue as Model.Slot.Slot;

                // Read from the incoming slot before any update method runs, so later writes to
                // Slot.Sync inside those methods do not change this value.
                bool isSynced = (newValue.Sync == LorneDex.WS800.Model.Slot.SyncStatus.SyncOK);
                // Reset first so a marker from an earlier channel-number change does not carry
                // over; only the offline path may set it again.
                channel.ChannelBackgroundColor = "#e3e3e3";
                // Offline, every field of oldValue and newValue is compared and restyled; online,
                // only the channel number is tracked here.
                if (!newValue.IsOnlineMode)
                {
                    channel.UpdateSyncStatusOfflineMode(channel, oldValue, newValue, needToSyncColor, needToSyncBackgroundColor, syncedColor, isSyncBackgroundColor, isSynced);
                }
                else
                {
                    // UpdateSyncChannelNumber restyles only the channel number and records the
                    // outcome in newValue.NeedToSyncChannelNumber.
                    channel.UpdateSyncChannelNumber(channel, oldValue, newValue, enumconverter, needToSyncColor, needToSyncBackgroundColor, syncedColor, isSyncBackgroundColorChannel);

                    // During the change callback, Slot already returns the new value, so this
                    // reads the flag that UpdateSyncChannelNumber just set. It then turns the flag
                    // into the slot's overall status: true gives NeedToSync, false gives SyncOK.
                    channel.Slot.Sync = channel.Slot.NeedToSyncChannelNumber ? LorneDex.WS800.Model.Slot.SyncStatus.NeedToSync : LorneDex.WS800.Model.Slot.SyncStatus.SyncOK;
                }

            }
            catch (Exception ex)
            {
                // An exception in either path is logged and the remaining steps for this change
                // are skipped. This includes a null new slot, or a null old slot reaching a
                // comparison in the online path. The property keeps the new value regardless.
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Raises EventGetSync with false as the source; it bubbles up to ancestors of this
        /// control.
        /// </summary>
        private void SendGetSyncEvent()
        {
            RaiseEvent(new RoutedEventArgs(EventGetSyncHandler, false));
        }

        /// <summary>
        /// Acts as the coercion step for Slot and never rejects a value. When the transmitter is
        /// Off, it zeroes both RF signal readings and the audio level on the slot object itself,
        /// then returns the same instance.
        /// </summary>
        private static Object SlotDataValidator(DependencyObject d, Object baseValue)
        {
            LorneDex.WS800.Model.Slot.Slot custom = (LorneDex.WS800.Model.Slot.Slot)baseValue;
            // The null check lets a null slot pass through unchanged instead of failing here.
            if (custom != null && custom.TxStatus == LorneDex.WS800.Model.Slot.TxStatus.Off)
            {
                custom.RfChannel.RfSignalAX = 0;
                custom.RfChannel.RfSignalBX = 0;
                custom.AudioLevel = 0;
            }
            return custom;
        }

        /// <summary>
        /// HPVolumn mute is re-raised as MuteEvent with false as the source.
        /// </summary>
        private void HPVolumn_MuteEvent(object sender, RoutedEventArgs e)
        {
           
            RaiseEvent(new RoutedEventArgs(MuteEventHandler, false));

        }

        /// <summary>
        /// MainVolumn mute is re-raised as MuteEvent with true as the source.
        /// </summary>
        private void MainVolumn_MuteEvent(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(MuteEventHandler, true));
        }

       
        /// <summary>
        /// Main volume change is re-raised as ValueEvent with true as the source.
        /// </summary>
        private void MainVolumnControl_ValueEvent(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(ValueEventHandler, true));
        }

        /// <summary>
        /// Headphone-side volume change is re-raised as ValueEvent with false as the source.
        /// </summary>
        private void HPVolumnControl_ValueEvent(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(ValueEventHandler, false));
        }

        /// <summary>
        /// Asks an ancestor to edit this slot by bubbling EditSlot.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(EditSlotEvent));
        }

        /// <summary>
        /// When the alert colour animation ends, the alerts element gets a green background and the
        /// localized no-alert text. This writes only the element, so Slot.IsAlert and Slot.Alert
        /// keep their values.
        /// </summary>
        private void ColorAnimationUsingKeyFrames_Completed(object sender, EventArgs e)
        {
            alerts.Background = Brushes.Green;
            alerts.Text = ConverterHelper.GetUIString("SLOTALERT_NOALERT");
        }

        /// <summary>
        /// Forwards the start of a volume drag as ValueEventStart.
        /// </summary>
        private void VolumnControl_DragStart(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(ValueEventStartHandler));
        }

        #region Function update UI
        /// <summary>
        /// Tracks whether TxRfPower still needs syncing, keeping the pending value in
        /// Slot.OldTxRFPower and the state in NeedToSyncTxRFPower. Example: an edit changes the
        /// power to X, so OldTxRFPower becomes X and the field shows pending. A later unedited
        /// update still carrying Y keeps the pending style and the text X. The first update
        /// carrying X shows it synced, clears the flag, and clears the slot alert.
        /// </summary>
        private void UpdateSyncTxRFPower(Dialog10Channel channel, Model.Slot.Slot oldValue, Model.Slot.Slot newValue, EnumToFriendlyNameConverter enumconverter, Style needToSyncColor, Style needToSyncBackgroundColor, Style syncedColor, Style isSyncBackgroundColor)
        {
            if (channel.Slot.IsLoadedPreset)
            {
                // This branch does not return, so the checks below still run in the same call with
                // OldTxRFPower already equal to the new value.
                if (!oldValue.TxRfPower.Equals(newValue.TxRfPower))
                {
                    channel.Slot.OldTxRFPower = newValue.TxRfPower;
                    // Convert is called in its single-value form with null target type, parameter
                    // and culture; its ToString result becomes the displayed text.
                    channel.txRF.Text = enumconverter.Convert(channel.Slot.OldTxRFPower, null, null, null).ToString();
                    channel.Slot.NeedToSyncTxRFPower = true;
                    channel.txRF.Style = needToSyncColor;
                    channel.txRFParent.Style = needToSyncBackgroundColor;
                }
            }
            // An edit that changes the value marks it pending and stops here, so no later branch
            // can show it synced in the same call.
            if (channel.Slot.IsEdited)
            {
                if (!oldValue.TxRfPower.Equals(newValue.TxRfPower))
                {
                    channel.Slot.OldTxRFPower = newValue.TxRfPower;
                    channel.txRF.Text = enumconverter.Convert(channel.Slot.OldTxRFPower, null, null, null).ToString();
                    channel.Slot.NeedToSyncTxRFPower = true;
                    channel.txRF.Style = needToSyncColor;
                    channel.txRFParent.Style = needToSyncBackgroundColor;
                    return;
                }
            }
            // With the transmitter Off or Mute, styles and the flag stay as they are; only the
            // stored value follows the incoming one.
            if (channel.Slot.TxStatus == TxStatus.Off || channel.Slot.TxStatus == TxStatus.Mute)
            {

                channel.Slot.OldTxRFPower = newValue.TxRfPower;
                return;
            }

            // While pending, the text keeps showing the stored value, not the incoming one, until
            // the two match.
            if (channel.Slot.NeedToSyncTxRFPower)
            {
                if (!channel.Slot.OldTxRFPower.Equals(newValue.TxRfPower))
                {
                    channel.txRF.Style = needToSyncColor;
                    channel.txRF.Text = enumconverter.Convert(channel.Slot.OldTxRFPower, null, null, null).ToString();
                    channel.txRFParent.Style = needToSyncBackgroundColor;
                }
                else
                {
                    // The incoming value now equals the pending one, so the field is shown synced
                    // and the slot-wide alert is cleared as well.
                    channel.txRF.Style = syncedColor;
                    channel.txRFParent.Style = isSyncBackgroundColor;
                    channel.Slot.OldTxRFPower = newValue.TxRfPower;
                    channel.txRF.Text = enumconverter.Convert(channel.Slot.OldTxRFPower, null, null, null).ToString();
                    channel.Slot.NeedToSyncTxRFPower = false;
                    channel.Slot.IsAlert = false;
                    channel.Slot.Alert = ConverterHelper.GetUIString("SLOTALERT_NOALERT");
                }
            }
            else
            {
                // Nothing pending: the incoming value is shown as synced and becomes the stored
                // value.
                channel.txRF.Style = syncedColor;
                channel.txRFParent.Style = isSyncBackgroundColor;
                channel.Slot.OldTxRFPower = newValue.TxRfPower;
                channel.txRF.Text = enumconverter.Convert(channel.Slot.OldTxRFPower, null, null, null).ToString();
                channel.Slot.NeedToSyncTxRFPower = false;
            }
            
           
        }
        /// <summary>
        /// Applies the same pending/synced tracking as UpdateSyncTxRFPower to LowCut, using
        /// OldLowCut, NeedToSyncLowCut and the lowCut elements.
        /// </summary>
        private void UpdateSyncLowCut(Dialog10Channel channel, Model.Slot.Slot oldValue, Model.Slot.Slot newValue, EnumToFriendlyNameConverter enumconverter, Style needToSyncColor, Style needToSyncBackgroundColor, Style syncedColor, Style isSyncBackgroundColor)
        {
            if (channel.Slot.IsLoadedPreset)
            {
                if (!oldValue.LowCut.Equals(newValue.LowCut))
                {
                    channel.Slot.OldLowCut = newValue.LowCut;
                    channel.lowCut.Text = enumconverter.Convert(channel.Slot.OldLowCut, null, null, null).ToString();
                    channel.Slot.NeedToSyncLowCut = true;
                    channel.lowCut.Style = needToSyncColor;
                    channel.lowCutParent.Style = needToSyncBackgroundColor;
                }
            }
            if (channel.Slot.IsEdited)
            {
                if (!oldValue.LowCut.Equals(newValue.LowCut))
                {
                    channel.Slot.OldLowCut = newValue.LowCut;
                    channel.lowCut.Text = enumconverter.Convert(channel.Slot.OldLowCut, null, null, null).ToString();
                    channel.Slot.NeedToSyncLowCut = true;
                    channel.lowCut.Style = needToSyncColor;
                    channel.lowCutParent.Style = needToSyncBackgroundColor;
                    return;
                }
            }
            if (channel.Slot.TxStatus == TxStatus.Off || channel.Slot.TxStatus == TxStatus.Mute)
            {

                channel.Slot.OldLowCut = newValue.LowCut;
                return;
            }
            if (channel.Slot.NeedToSyncLowCut)
            {
                if (!channel.Slot.OldLowCut.Equals(newValue.LowCut))
                {
                    channel.lowCut.Style = needToSyncColor;
                    channel.lowCut.Text = enumconverter.Convert(channel.Slot.OldLowCut, null, null, null).ToString();
                    channel.lowCutParent.Style = needToSyncBackgroundColor;
                }
                else
                {
                    channel.lowCut.Style = syncedColor;
                    channel.lowCutParent.Style = isSyncBackgroundColor;
                    channel.Slot.OldLowCut = newValue.LowCut;
                    channel.lowCut.Text = enumconverter.Convert(channel.Slot.OldLowCut, null, null, null).ToString();
                    channel.Slot.NeedToSyncLowCut = false;
                    channel.Slot.IsAlert = false;
                    channel.Slot.Alert = ConverterHelper.GetUIString("SLOTALERT_NOALERT");
                }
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
        /// Applies the same pending/synced tracking as UpdateSyncTxRFPower to PowerSwitchMode,
        /// using OldPowerSwitchMode, NeedToSyncPowerSwitchMode and the pwrSwitch elements.
        /// </summary>
        private void UpdateSyncPowerSwitchMode(Dialog10Channel channel, Model.Slot.Slot oldValue, Model.Slot.Slot newValue, EnumToFriendlyNameConverter enumconverter, Style needToSyncColor, Style needToSyncBackgroundColor, Style syncedColor, Style isSyncBackgroundColor)
        {

            if (channel.Slot.IsLoadedPreset)
            {
                if (!oldValue.PowerSwitchMode.Equals(newValue.PowerSwitchMode))
                {
                    channel.Slot.OldPowerSwitchMode = newValue.PowerSwitchMode;
                    channel.pwrSwitch.Text = enumconverter.Convert(channel.Slot.OldPowerSwitchMode, null, null, null).ToString();
                    channel.Slot.NeedToSyncPowerSwitchMode = true;
                    channel.pwrSwitch.Style = needToSyncColor;
                    channel.pwrSwitchParent.Style = needToSyncBackgroundColor;
                }
            }
            if (channel.Slot.IsEdited)
            {
                if (!oldValue.PowerSwitchMode.Equals(newValue.PowerSwitchMode))
                {
                    channel.Slot.OldPowerSwitchMode = newValue.PowerSwitchMode;
                    channel.pwrSwitch.Text = enumconverter.Convert(channel.Slot.OldPowerSwitchMode, null, null, null).ToString();
                    channel.Slot.NeedToSyncPowerSwitchMode = true;
                    channel.pwrSwitch.Style = needToSyncColor;
                    channel.pwrSwitchParent.Style = needToSyncBackgroundColor;
                    return;
                }
            }
            if (channel.Slot.TxStatus == TxStatus.Off || channel.Slot.TxStatus == TxStatus.Mute)
            {
                channel.Slot.OldPowerSwitchMode = newValue.PowerSwitchMode;
                return;
            }
            if (channel.Slot.NeedToSyncPowerSwitchMode)
            {
                if (!channel.Slot.OldPowerSwitchMode.Equals(newValue.PowerSwitchMode))
                {
                    channel.pwrSwitch.Style = needToSyncColor;
                    channel.pwrSwitch.Text = enumconverter.Convert(channel.Slot.OldPowerSwitchMode, null, null, null).ToString();
                    channel.pwrSwitchParent.Style = needToSyncBackgroundColor;
                }
                else
                {
                    channel.pwrSwitch.Style = syncedColor;
                    channel.pwrSwitchParent.Style = isSyncBackgroundColor;
                    channel.Slot.OldPowerSwitchMode = newValue.PowerSwitchMode;
                    channel.pwrSwitch.Text = enumconverter.Convert(channel.Slot.OldPowerSwitchMode, null, null, null).ToString();
                    channel.Slot.NeedToSyncPowerSwitchMode = false;
                    channel.Slot.IsAlert = false;
                    channel.Slot.Alert = ConverterHelper.GetUIString("SLOTALERT_NOALERT");
                }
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
        /// Applies the same pending/synced tracking as UpdateSyncTxRFPower to TxLock, using
        /// OldTxLock, NeedToSyncTxLock and the txLock elements.
        /// </summary>
        private void UpdateSyncTxLock(Dialog10Channel channel, Model.Slot.Slot oldValue, Model.Slot.Slot newValue, EnumToFriendlyNameConverter enumconverter, Style needToSyncColor, Style needToSyncBackgroundColor, Style syncedColor, Style isSyncBackgroundColor)
        {
            if (channel.Slot.IsLoadedPreset)
            {
                if (!oldValue.TxLock.Equals(newValue.TxLock))
                {
                    channel.Slot.OldTxLock = newValue.TxLock;
                    channel.txLock.Text = enumconverter.Convert(channel.Slot.OldTxLock, null, null, null).ToString();
                    channel.Slot.NeedToSyncTxLock = true;
                    channel.txLock.Style = needToSyncColor;
                    channel.txLockParent.Style = needToSyncBackgroundColor;
                }
            }
            if (channel.Slot.IsEdited)
            {
                if (!oldValue.TxLock.Equals(newValue.TxLock))
                {
                    channel.Slot.OldTxLock = newValue.TxLock;
                    channel.txLock.Text = enumconverter.Convert(channel.Slot.OldTxLock, null, null, null).ToString();
                    channel.Slot.NeedToSyncTxLock = true;
                    channel.txLock.Style = needToSyncColor;
                    channel.txLockParent.Style = needToSyncBackgroundColor;
                    return;
                }
            }
            if (channel.Slot.TxStatus == TxStatus.Off || channel.Slot.TxStatus == TxStatus.Mute)
            {

                channel.Slot.OldTxLock = newValue.TxLock;
                return;
            }

            if (channel.Slot.NeedToSyncTxLock)
            {
                if (!channel.Slot.OldTxLock.Equals(newValue.TxLock))
                {
                    channel.txLock.Style = needToSyncColor;
                    channel.txLock.Text = enumconverter.Convert(channel.Slot.OldTxLock, null, null, null).ToString();

                    channel.txLockParent.Style = needToSyncBackgroundColor;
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

        private void UpdateSyncRFStanbyMode(Dialog10Channel channel, Model.Slot.Slot oldValue, Model.Slot.Slot newValue, EnumToFriendlyNameConverter enumconverter, Style needToSyncColor, Style needToSyncBackgroundColor, Style syncedColor, Style isSyncBackgroundColor)
        {
        }
        /// <summary>
        /// Follows the pattern of UpdateSyncTxRFPower for ButtonMode, except that preset and edit
        /// changes mark it pending only when TxType is neither HandHeld nor Bodypack. For those two
        /// types, a changed value falls through to the Off/Mute and flag checks instead.
        /// </summary>
        private void UpdateSyncButtonMode(Dialog10Channel channel, Model.Slot.Slot oldValue, Model.Slot.Slot newValue, EnumToFriendlyNameConverter enumconverter, Style needToSyncColor, Style needToSyncBackgroundColor, Style syncedColor, Style isSyncBackgroundColor)
        {
            if (channel.Slot.IsLoadedPreset)
            {
                if (!oldValue.ButtonMode.Equals(newValue.ButtonMode) &&channel.Slot.TxType != TransmiterType.HandHeld && channel.Slot.TxType != TransmiterType.Bodypack)
                {
                    channel.Slot.OldTXButtonMode = newValue.ButtonMode;
                    channel.btnMode.Text = enumconverter.Convert(channel.Slot.OldTXButtonMode, null, null, null).ToString();
                    channel.Slot.NeedToSyncButtonMode = true;
                    channel.btnMode.Style = needToSyncColor;
                    channel.btnModeParent.Style = needToSyncBackgroundColor;
                }
            }
            if (channel.Slot.IsEdited)
            {
                if (!oldValue.ButtonMode.Equals(newValue.ButtonMode) && channel.Slot.TxType != TransmiterType.HandHeld && channel.Slot.TxType != TransmiterType.Bodypack)
                {
                    channel.Slot.OldTXButtonMode = newValue.ButtonMode;
                    channel.btnMode.Text = enumconverter.Convert(channel.Slot.OldTXButtonMode, null, null, null).ToString();
                    channel.Slot.NeedToSyncButtonMode = true;
                    channel.btnMode.Style = needToSyncColor;
                    channel.btnModeParent.Style = needToSyncBackgroundColor;
                    return;
                }
            }
            if (channel.Slot.TxStatus == TxStatus.Off || channel.Slot.TxStatus == TxStatus.Mute)
            {

                channel.Slot.OldTXButtonMode = newValue.ButtonMode;
                return;
            }
            if (channel.Slot.NeedToSyncButtonMode)
            {
                if (!channel.Slot.OldTXButtonMode.Equals(newValue.ButtonMode))
                {
                    channel.btnMode.Style = needToSyncColor;
                    channel.btnMode.Text = enumconverter.Convert(channel.Slot.OldTXButtonMode, null, null, null).ToString();
                    channel.btnModeParent.Style = needToSyncBackgroundColor;
                }
                else
                {
                    channel.btnMode.Style = syncedColor;
                    channel.btnModeParent.Style = isSyncBackgroundColor;
                    channel.Slot.OldTXButtonMode = newValue.ButtonMode;
                    channel.btnMode.Text = enumconverter.Convert(channel.Slot.OldTXButtonMode, null, null, null).ToString();
                    channel.Slot.NeedToSyncButtonMode = false;
                    channel.Slot.IsAlert = false;
                    channel.Slot.Alert = ConverterHelper.GetUIString("SLOTALERT_NOALERT");
                }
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
        /// Offline comparison of the old and new slot, field by field. A changed field gets the
        /// need-to-sync style and forces Slot.Sync to NeedToSync; for every field except name and
        /// channel number, the new value is also stored in the matching Old* property. An unchanged
        /// field is restyled as synced only when isSynced is true; otherwise it keeps its previous
        /// style.
        /// </summary>
        private void UpdateSyncStatusOfflineMode(Dialog10Channel channel, Model.Slot.Slot oldValue, Model.Slot.Slot newValue, Style needToSyncColor, Style needToSyncBackgroundColor, Style syncedColor, Style isSyncBackgroundColor, bool isSynced)
        {
            // Returns when either slot is null, as on the first assignment, leaving every style
            // untouched.
            if (oldValue == null || newValue == null)
            {
                return;
            }
            // A name change is marked pending without recording any old name.
            if (!oldValue.Name.Equals(newValue.Name))
            {
                channel.slotName.Style = needToSyncColor;
                channel.slotNameParent.Style = needToSyncBackgroundColor;
                channel.Slot.Sync = LorneDex.WS800.Model.Slot.SyncStatus.NeedToSync;
            }
            else
            {
                if (isSynced)
                {
                    channel.slotName.Style = syncedColor;
                    channel.slotNameParent.Style = isSyncBackgroundColor;
                }
            }

            // The channel number marks its background through a brush and ChannelBackgroundColor
            // rather than a style, unlike the other fields. The brush outranks a style, so the
            // synced branch clears it.
            if (oldValue.RfChannel.ChannelNumber != newValue.RfChannel.ChannelNumber)
            {
                channel.channelNumber.Style = needToSyncColor;
                channel.ChannelBackgroundColor = "#FF465561";
                channel.channelNumberParent.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF465561"));
                channel.Slot.Sync = LorneDex.WS800.Model.Slot.SyncStatus.NeedToSync;
            }
            else
            {
                // isSynced was read before this call. Example: the name changed, the channel
                // number did not, and the incoming Sync was SyncOK. The name turns need-to-sync
                // and Slot.Sync becomes NeedToSync, yet the channel number still gets the synced
                // style here.
                if (isSynced)
                {
                    channel.ChannelBackgroundColor = "#e3e3e3";
                    channel.channelNumber.Style = syncedColor;
                    channel.channelNumberParent.ClearValue(Border.BackgroundProperty);
                    channel.channelNumberParent.Style = isSyncBackgroundColor;
                }
            }
            // A change to either the gain or the gain lock marks txGain pending, but only the gain
            // is stored in OldTxPreampGain.
            if (!oldValue.TxPreampGain.Equals(newValue.TxPreampGain) || !oldValue.TxGainLock.Equals(newValue.TxGainLock))
            {
                channel.txGain.Style = needToSyncColor;
                channel.txGainParent.Style = needToSyncBackgroundColor;
                channel.Slot.Sync = LorneDex.WS800.Model.Slot.SyncStatus.NeedToSync;
                channel.Slot.OldTxPreampGain = newValue.TxPreampGain;
            }
            else
            {
                if (isSynced)
                {
                    channel.txGain.Style = syncedColor;
                    channel.txGainParent.Style = isSyncBackgroundColor;
                }
            }

            if (!oldValue.LowCut.Equals(newValue.LowCut))
            {
                channel.lowCut.Style = needToSyncColor;
                channel.lowCutParent.Style = needToSyncBackgroundColor;
                channel.Slot.Sync = LorneDex.WS800.Model.Slot.SyncStatus.NeedToSync;
                channel.Slot.OldLowCut = newValue.LowCut;
            }
            else
            {
                if (isSynced)
                {
                    channel.lowCut.Style = syncedColor;
                    channel.lowCutParent.Style = isSyncBackgroundColor;
                }
            }

            if (!oldValue.TxRfPower.Equals(newValue.TxRfPower))
            {
                channel.txRF.Style = needToSyncColor;
                channel.txRFParent.Style = needToSyncBackgroundColor;
                channel.Slot.Sync = LorneDex.WS800.Model.Slot.SyncStatus.NeedToSync;
                channel.Slot.OldTxRFPower = newValue.TxRfPower;
            }
            else
            {
                if (isSynced)
                {
                    channel.txRF.Style = syncedColor;
                    channel.txRFParent.Style = isSyncBackgroundColor;
                }
            }

            if (!oldValue.PowerSwitchMode.Equals(newValue.PowerSwitchMode))
            {
                channel.pwrSwitch.Style = needToSyncColor;
                channel.pwrSwitchParent.Style = needToSyncBackgroundColor;
                channel.Slot.Sync = LorneDex.WS800.Model.Slot.SyncStatus.NeedToSync;
                channel.Slot.OldPowerSwitchMode = newValue.PowerSwitchMode;
            }
            else
            {
                if (isSynced)
                {
                    channel.pwrSwitch.Style = syncedColor;
                    channel.pwrSwitchParent.Style = isSyncBackgroundColor;
                }
            }

            if (!oldValue.ButtonMode.Equals(newValue.ButtonMode))
            {
                channel.btnMode.Style = needToSyncColor;
                channel.btnModeParent.Style = needToSyncBackgroundColor;
                channel.Slot.Sync = LorneDex.WS800.Model.Slot.SyncStatus.NeedToSync;
                channel.Slot.OldTXButtonMode = newValue.ButtonMode;
            }
            else
            {
                if (isSynced)
                {
                    channel.btnMode.Style = syncedColor;
                    channel.btnModeParent.Style = isSyncBackgroundColor;
                }
            }

            if (!oldValue.TxLock.Equals(newValue.TxLock))
            {
                channel.txLock.Style = needToSyncColor;
                channel.txLockParent.Style = needToSyncBackgroundColor;
                channel.Slot.Sync = LorneDex.WS800.Model.Slot.SyncStatus.NeedToSync;
                channel.Slot.OldTxLock = newValue.TxLock;
            }
            else
            {
                if (isSynced)
                {
                    channel.txLock.Style = syncedColor;
                    channel.txLockParent.Style = isSyncBackgroundColor;
                }
            }

            // The pending standby value is stored in OldRFStandbyMode.
            if (!oldValue.StandbyMode.Equals(newValue.StandbyMode))
            {
                channel.standbyMode.Style = needToSyncColor;
                channel.standbyModeParent.Style = needToSyncBackgroundColor;
                channel.Slot.Sync = LorneDex.WS800.Model.Slot.SyncStatus.NeedToSync;
                channel.Slot.OldRFStandbyMode = newValue.StandbyMode;
            }
            else
            {
                if (isSynced)
                {
                    channel.standbyMode.Style = syncedColor;
                    channel.standbyModeParent.Style = isSyncBackgroundColor;
                }
            }
        }
        /// <summary>
        /// Tracks the name against Slot.OldName, which this method reads but never writes; the flag
        /// is written on newValue. An edited change is pending unless the name is back to OldName.
        /// With the transmitter Off or Mute nothing changes. Otherwise a pending name turns synced
        /// once Name equals OldName.
        /// </summary>
        private void UpdateSyncName(Dialog10Channel channel, Model.Slot.Slot oldValue, Model.Slot.Slot newValue, EnumToFriendlyNameConverter enumconverter, Style needToSyncColor, Style needToSyncBackgroundColor, Style syncedColor, Style isSyncBackgroundColor)
        {
            if (channel.Slot.IsEdited)
            {
                if (!oldValue.Name.Equals(newValue.Name))
                {
                    // An edit that returns the name to OldName clears the pending state instead of
                    // setting it.
                    if (channel.Slot.Name.Equals(channel.Slot.OldName))
                    {
                        channel.slotName.Style = syncedColor;
                        channel.slotNameParent.Style = isSyncBackgroundColor;
                        newValue.NeedToSynName = false;
                        return;
                    }
                    channel.slotName.Style = needToSyncColor;
                    channel.slotNameParent.Style = needToSyncBackgroundColor;
                    newValue.NeedToSynName = true;
                    return;
                }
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
        /// An edited or preset channel-number change marks it pending and returns. Otherwise, the
        /// first call where the flag is set and TxStatus is not Off shows it synced and clears the
        /// flag; the incoming number is not compared with any stored value. If the flag is clear,
        /// styles are left as they are.
        /// </summary>
        private void UpdateSyncChannelNumber(Dialog10Channel channel, Model.Slot.Slot oldValue, Model.Slot.Slot newValue, EnumToFriendlyNameConverter enumconverter, Style needToSyncColor, Style needToSyncBackgroundColor, Style syncedColor, Style isSyncBackgroundColor)
        {
            if (channel.Slot.IsLoadedPreset || channel.Slot.IsEdited)
            {
                if (!oldValue.RfChannel.ChannelNumber.Equals(newValue.RfChannel.ChannelNumber))
                {
                    channel.channelNumber.Style = needToSyncColor;
                    channel.channelNumberParent.Style = needToSyncBackgroundColor;
                    newValue.NeedToSyncChannelNumber = true;
                    return;
                }
            }
            // Example: after an edit sets the flag, an update with TxStatus Off returns here and
            // stays pending. An update with Mute, or any status other than Off, reaches the lines
            // below and clears the flag.
            if (!(channel.Slot.NeedToSyncChannelNumber && channel.Slot.TxStatus != TxStatus.Off))
                return;
            channel.channelNumber.Style = syncedColor;
            channel.channelNumberParent.Style = isSyncBackgroundColor;
            newValue.NeedToSyncChannelNumber = false;
        }
        /// <summary>
        /// Follows the TxRfPower pattern for TxPreampGain, keeping the pending gain in
        /// OldTxPreampGain. This method has no Off or Mute check, so a transmitter in either state
        /// still goes through the pending comparison.
        /// </summary>
        private void UpdateSyncTXGain(Dialog10Channel channel, Model.Slot.Slot oldValue, Model.Slot.Slot newValue, IMultiValueConverter enumconverter, Style needToSyncColor, Style needToSyncBackgroundColor, Style syncedColor, Style isSyncBackgroundColor)
        {

            if (channel.Slot.IsLoadedPreset)
            {
                var valueGain = oldValue.TxPreampGain;
                if (!valueGain.Equals(newValue.TxPreampGain))
                {
                    channel.Slot.OldTxPreampGain = newValue.TxPreampGain;
                    // The multi-value converter gets an array of the pending gain and
                    // newValue.Pad, with null target type, parameter and culture; the pad value
                    // therefore affects the text shown.
                    channel.txGain.Text = enumconverter.Convert(new Object[] { channel.Slot.OldTxPreampGain, newValue.Pad }, null, null, null).ToString();
                    channel.Slot.NeedToSyncTxPreampGain = true;
                    channel.txGain.Style = needToSyncColor;
                    channel.txGainParent.Style = needToSyncBackgroundColor;
                }
            }
            if (channel.Slot.IsEdited)
            {
                var valueGain = oldValue.TxPreampGain;
                if (!valueGain.Equals(newValue.TxPreampGain))
                {
                    channel.Slot.OldTxPreampGain = newValue.TxPreampGain;
                    channel.txGain.Text = enumconverter.Convert(new Object[] { channel.Slot.OldTxPreampGain, newValue.Pad }, null, null, null).ToString();
                    channel.Slot.NeedToSyncTxPreampGain = true;
                    channel.txGain.Style = needToSyncColor;
                    channel.txGainParent.Style = needToSyncBackgroundColor;
                    return;
                }
            }
            if (channel.Slot.NeedToSyncTxPreampGain)
            {
                var valueGain = channel.Slot.OldTxPreampGain;
                if (!valueGain.Equals(newValue.TxPreampGain))
                {
                    channel.txGain.Style = needToSyncColor;
                    channel.txGain.Text = enumconverter.Convert(new Object[] { channel.Slot.OldTxPreampGain, newValue.Pad}, null, null, null).ToString();
                    channel.txGainParent.Style = needToSyncBackgroundColor;
                }
                else
                {
                    channel.txGain.Style = syncedColor;
                    channel.txGainParent.Style = isSyncBackgroundColor;
                    channel.Slot.OldTxPreampGain = newValue.TxPreampGain;
                    channel.txGain.Text = enumconverter.Convert(new Object[] { channel.Slot.OldTxPreampGain, newValue.Pad}, null, null, null).ToString();
                    channel.Slot.NeedToSyncTxPreampGain = false;
                    channel.Slot.IsAlert = false;
                    channel.Slot.Alert = ConverterHelper.GetUIString("SLOTALERT_NOALERT");
                }
            }
            else
            {
                channel.txGain.Style = syncedColor;
                channel.txGainParent.Style = isSyncBackgroundColor;
                channel.Slot.OldTxPreampGain = newValue.TxPreampGain;
                channel.txGain.Text = enumconverter.Convert(new Object[] { channel.Slot.OldTxPreampGain, newValue.Pad}, null, null, null).ToString();
                channel.Slot.NeedToSyncTxPreampGain = false;
            }
        }
        #endregion





    }
}
