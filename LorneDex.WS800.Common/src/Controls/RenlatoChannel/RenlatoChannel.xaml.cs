/*
 * Displays one slot's transmitter settings and marks each setting as pending or in step, driven by
 * the Slot dependency property. Assigning a Slot first runs SlotDataValidator, which zeroes the
 * signal and audio levels of a transmitter that is Off. Then SlotDataChanged compares the previous
 * and new Slot: for an offline slot it repaints every setting field and raises Slot.Sync to
 * NeedToSync on any difference, and for an online slot it tracks only the channel number.
 * Per-field helpers keep a snapshot in the slot's Old* properties and a NeedToSync* flag per
 * setting, and clear the flag and the alert once the incoming value matches the snapshot. Clicks,
 * mutes, value changes and drags from child controls are re-raised as bubbling routed events so an
 * ancestor can act on them.
 */
using LorneDex.WS800.Common.Converter;
using LorneDex.WS800.Model.Slot;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using log4net;
using LorneDex.WS800.Common.Helper;

namespace LorneDex.WS800.Common.Controls.RenlatoChannel
{
    /// <summary>
    /// Interaction logic for RenlatoChannel.xaml
    /// </summary>
    public partial class RenlatoChannel : UserControl
    {
        /// <summary>
        /// Static so the static SlotDataChanged callback can pass them to the instance helpers.
        /// Each constructor reassigns them from its own resource lookup, so all controls share
        /// whatever the most recently created instance found.
        /// </summary>
        static Style needToSyncColor;
        static Style needToSyncBackgroundColor;
        static Style isSyncBackgroundColor;
        static Style syncedColor;
        /// <summary>
        /// Turns enum values into the display text that the per-field helpers write into the
        /// setting fields.
        /// </summary>
        static EnumToFriendlyNameConverter enumconverter;
        static TxGainRenlatoConverter txGainConverter;
        /// <summary>
        /// Used for the channel number's parent only in the online path; the offline path gives the
        /// same element isSyncBackgroundColor instead.
        /// </summary>
        static Style isSyncBackgroundColorChannel;
        public RenlatoChannel()
        {
            // Must run before the lookups below, because it loads the XAML and so makes the
            // control's resources and named elements available. FindResource throws if a key
            // cannot be resolved, so every key below has to exist in the resource chain.
            InitializeComponent();
            needToSyncColor = (Style)FindResource("NeedToSyncColor");
            needToSyncBackgroundColor = (Style)FindResource("NeedToSyncBackground");
            isSyncBackgroundColor = (Style)FindResource("IsSyncBackground");
            isSyncBackgroundColorChannel = (Style)FindResource("IsSyncBackgroundChannel");
            syncedColor = (Style)FindResource("SyncOKColor");
            enumconverter = new EnumToFriendlyNameConverter();
            txGainConverter = new TxGainRenlatoConverter();

        }
        #region Event Handler
        /// <summary>
        /// All six events use bubbling routing, so handlers attached on any ancestor of this
        /// control receive them. Each CLR event wrapper only adds or removes handlers on its shared
        /// RoutedEvent field.
        /// </summary>
        public static readonly RoutedEvent UpdateGUINoAlertHandler
    = EventManager.RegisterRoutedEvent("UpdateGUINoAlert", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RenlatoChannel));
        public event RoutedEventHandler UpdateGUINoAlert
        {
            add { AddHandler(UpdateGUINoAlertHandler, value); }
            remove { RemoveHandler(UpdateGUINoAlertHandler, value); }
        }

        public static readonly RoutedEvent EditSlotEvent
    = EventManager.RegisterRoutedEvent("EditSlot", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RenlatoChannel));

        public event RoutedEventHandler EditSlot
        {
            add { AddHandler(EditSlotEvent, value); }
            remove { RemoveHandler(EditSlotEvent, value); }
        }

        /// <summary>
        /// Raised by both mute handlers. The event source is set to true for the main volume
        /// control and to false for the headphone control.
        /// </summary>
        public static readonly RoutedEvent MuteEventHandler
    = EventManager.RegisterRoutedEvent("MuteEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RenlatoChannel));
        public event RoutedEventHandler MuteEvent
        {
            add { AddHandler(MuteEventHandler, value); }
            remove { RemoveHandler(MuteEventHandler, value); }
        }
        /// <summary>
        /// Raised on each value change from either volume control, with the same true/false source
        /// convention as MuteEvent.
        /// </summary>
        public static readonly RoutedEvent ValueEventHandler
    = EventManager.RegisterRoutedEvent("ValueEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RenlatoChannel));
        public event RoutedEventHandler ValueEvent
        {
            add { AddHandler(ValueEventHandler, value); }
            remove { RemoveHandler(ValueEventHandler, value); }
        }
        /// <summary>
        /// Raised when either volume control starts a drag. Unlike ValueEvent, it carries no
        /// true/false source argument.
        /// </summary>
        public static readonly RoutedEvent ValueEventStartHandler
= EventManager.RegisterRoutedEvent("ValueEventStart", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RenlatoChannel));
        public event RoutedEventHandler ValueEventStart
        {
            add { AddHandler(ValueEventStartHandler, value); }
            remove { RemoveHandler(ValueEventStartHandler, value); }
        }
        /// <summary>
        /// Raised by SendGetSyncEvent with false as its source.
        /// </summary>
        public static readonly RoutedEvent EventGetSyncHandler
 = EventManager.RegisterRoutedEvent("EventGetSync", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RenlatoChannel));
        public event RoutedEventHandler EventGetSync
        {
            add { AddHandler(EventGetSyncHandler, value); }
            remove { RemoveHandler(EventGetSyncHandler, value); }
        }
        #endregion

        #region Method
        /// <summary>
        /// Clears the slot's alert state and text before announcing it, so a listener handling
        /// UpdateGUINoAlert already sees IsAlert false.
        /// </summary>
        private void Storyboard_Completed(object sender, EventArgs e)
        {
            Slot.IsAlert = false;
            Slot.Alert = ConverterHelper.GetUIString("SLOTALERT_NOALERT");
            RaiseEvent(new RoutedEventArgs(UpdateGUINoAlertHandler,false));

        }
        #endregion

        #region Properties
        /// <summary>
        /// The second metadata callback is a coerce callback. WPF runs SlotDataValidator on the
        /// assigned value first and stores its result, then calls SlotDataChanged with the previous
        /// and stored values. No default value is given, so the property starts as null.
        /// </summary>
        public static readonly DependencyProperty SlotProperty = DependencyProperty.Register(
            "Slot", typeof(Slot), typeof(RenlatoChannel), new FrameworkPropertyMetadata(SlotDataChanged, SlotDataValidator));
        /// <summary>
        /// The setter only forwards to SetValue. Bindings and styles set the dependency property
        /// without going through it, so any logic that must run on each assignment belongs in the
        /// callbacks, not here.
        /// </summary>
        public Slot Slot
        {

            get { return (Slot)GetValue(SlotProperty); }
            set
            {
                SetValue(SlotProperty, value);
            }
        }
        /// <summary>
        /// Hex color string for the channel cell. It is reset to the light gray on each Slot change
        /// and switched to the dark color when the offline path finds a new channel number. It is a
        /// plain auto-property, not a dependency property.
        /// </summary>
        public string  ChannelBackgroundColor { get; set; }
        #endregion

        #region Validator/Changed/Coerce Methods
        /// <summary>
        /// Runs after the new Slot is stored. Inside the helpers, renlatoChannel.Slot and slot_new
        /// are therefore the same object, and the Old* and NeedToSync* updates land on the new
        /// slot.
        /// </summary>
        private static void SlotDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            { 
                RenlatoChannel renlatoChannel = d as RenlatoChannel;
                Slot slot_old = e.OldValue as Slot;
                Slot slot_new = e.NewValue as Slot;

                // Captured once before any helper runs. Later assignments of NeedToSync to Sync
                // therefore do not change which unchanged fields the offline path repaints as
                // synced.
                bool isSynced = slot_new.Sync==SyncStatus.SyncOK;

                // Reset on every change; only the offline channel-number check can replace it.
                renlatoChannel.ChannelBackgroundColor = "#e3e3e3";
                // An offline slot gets the full field-by-field comparison and keeps whatever Sync
                // that comparison leaves; the online path below tracks only the channel number.
                if (!slot_new.IsOnlineMode)
                {
                    renlatoChannel.UpdateSyncStatusOfflineMode(renlatoChannel, slot_old, slot_new, needToSyncColor, needToSyncBackgroundColor, syncedColor, isSyncBackgroundColor, isSynced);
                    return;
                }

                // Passes the channel-specific background style in place of isSyncBackgroundColor.
                renlatoChannel.UpdateSyncChannelNumber(renlatoChannel, slot_old, slot_new, enumconverter, needToSyncColor, needToSyncBackgroundColor, syncedColor, isSyncBackgroundColorChannel);
                // Online Sync is derived only from the channel-number flag. For example, a new
                // slot arriving with Sync set to NeedToSync but NeedToSyncChannelNumber false ends
                // up SyncOK.
                renlatoChannel.Slot.Sync = renlatoChannel.Slot.NeedToSyncChannelNumber ? SyncStatus.NeedToSync : SyncStatus.SyncOK;
            }catch(Exception ex)
            {
                // Any exception from the lookups or helpers is logged and swallowed. The new Slot
                // value stays assigned, and the remaining steps of that call are skipped.
                logger.Error(ex);
            }
        }
        /// <summary>
        /// Asks listeners for a sync by raising EventGetSync with false as the event source.
        /// </summary>
        private void SendGetSyncEvent()
        {
            RaiseEvent(new RoutedEventArgs(EventGetSyncHandler,false));

        }

        /// <summary>
        /// This is a coerce step. It changes the incoming slot object itself, so the caller's
        /// instance is also zeroed. A null value is passed through unchanged.
        /// </summary>
        private static object SlotDataValidator(DependencyObject d, object baseValue)
        {
            Slot input = (Slot)baseValue;

            // Only Off zeroes the readings. Mute keeps them, even though the per-field helpers
            // treat Off and Mute alike.
            if (input != null && input.TxStatus == TxStatus.Off)
            {
                input.RfChannel.RfSignalAX = 0;
                input.RfChannel.RfSignalBX = 0;
                input.AudioLevel = 0;
            }
            return input;
        }
        /// <summary>
        /// The headphone and main mute handlers differ only in the source flag they pass on: false
        /// here, true for the main control. The two value handlers below follow the same split.
        /// </summary>
        private void HPVolumn_MuteEvent(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(MuteEventHandler,false));
        }

        private void MainVolumn_MuteEvent(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(MuteEventHandler, true));
        }

        private void MainVolumnControl_ValueEvent(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(ValueEventHandler,true));
        }

        private void HPVolumnControl_ValueEvent(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(ValueEventHandler, false));

        }

        /// <summary>
        /// Re-raises the click as EditSlot; this control takes no other action on the click.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(EditSlotEvent));
        }

        /// <summary>
        /// Paints the alerts element green with the no-alert text directly. Unlike
        /// Storyboard_Completed, it does not touch Slot.IsAlert or Slot.Alert.
        /// </summary>
        private void ColorAnimationUsingKeyFrames_Completed(object sender, EventArgs e)
        {
            alerts.Background = Brushes.Green;
            alerts.Text = ConverterHelper.GetUIString("SLOTALERT_NOALERT");
            
        }

        /// <summary>
        /// Forwarded as ValueEventStart so an ancestor can react when a drag begins, separately
        /// from the ValueEvent changes.
        /// </summary>
        private void VolumnControl_DragStart(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(ValueEventStartHandler));
        }
        /// <summary>
        /// Keeps the RF power display and its pending flag in step with the slot, in this order. A
        /// preset load or an edit with a changed value records it in OldTxRFPower, sets
        /// NeedToSyncTxRFPower and paints the field pending; the edit case returns there, while the
        /// preset case falls through. A transmitter that is Off or Mute only refreshes the
        /// snapshot. Otherwise a set flag stays pending while the snapshot differs from the new
        /// value, and is cleared together with the slot alert once they match. With no flag set,
        /// the field is painted synced.
        /// </summary>
        private void UpdateSyncTxRFPower(RenlatoChannel channel, Slot oldValue, Slot newValue, EnumToFriendlyNameConverter enumconverter, Style needToSyncColor, Style needToSyncBackgroundColor, Style syncedColor, Style isSyncBackgroundColor)
        {

            if (channel.Slot.IsLoadedPreset)
            {

                // Example: IsLoadedPreset is true, IsEdited is false, the transmitter is neither
                // Off nor Mute, and power changes from A to B. This block sets OldTxRFPower to B
                // and sets the flag. The flag check below then finds B equal to B and repaints the
                // field synced with the flag cleared, all in one call.
                if (!oldValue.TxRfPower.Equals(newValue.TxRfPower))
                {
                    channel.Slot.OldTxRFPower = newValue.TxRfPower;
                    channel.txRF.Text = enumconverter.Convert(channel.Slot.OldTxRFPower, null, null, null).ToString();
                    channel.Slot.NeedToSyncTxRFPower = true;
                    channel.txRF.Style = needToSyncColor;
                    channel.txRFParent.Style = needToSyncBackgroundColor;
                }


            }
            // Returns right after marking the field pending, so an edited change is not compared
            // against the snapshot that was just written.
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

            // Off or Mute: the snapshot follows the new value, but styles, text and the flag are
            // left as they are.
            if (channel.Slot.TxStatus == TxStatus.Off || channel.Slot.TxStatus == TxStatus.Mute)
            {
                channel.Slot.OldTxRFPower = newValue.TxRfPower;
                return;
            }
            if (channel.Slot.NeedToSyncTxRFPower)
            {

                // The snapshot holds the last recorded value. A mismatch keeps the pending look
                // and shows the snapshot's text, not the new value.
                if (!channel.Slot.OldTxRFPower.Equals(newValue.TxRfPower))
                {
                    channel.txRF.Style = needToSyncColor;
                    channel.txRF.Text = enumconverter.Convert(channel.Slot.OldTxRFPower, null, null, null).ToString();
                    channel.txRFParent.Style = needToSyncBackgroundColor;
                }
                else
                {
                    channel.txRF.Style = syncedColor;
                    channel.txRFParent.Style = isSyncBackgroundColor;
                    channel.Slot.OldTxRFPower = newValue.TxRfPower;
                    channel.txRF.Text = enumconverter.Convert(channel.Slot.OldTxRFPower, null, null, null).ToString();
                    channel.Slot.NeedToSyncTxRFPower = false;
                    // Reaching a match on a pending setting also clears the slot's alert.
                    channel.Slot.IsAlert = false;
                    channel.Slot.Alert = ConverterHelper.GetUIString("SLOTALERT_NOALERT");
                }
            }
            else
            {
                channel.txRF.Style = syncedColor;
                channel.txRFParent.Style = isSyncBackgroundColor;
                channel.Slot.OldTxRFPower = newValue.TxRfPower;
                channel.txRF.Text = enumconverter.Convert(channel.Slot.OldTxRFPower, null, null, null).ToString();
                channel.Slot.NeedToSyncTxRFPower = false;
            }

        }
        /// <summary>
        /// Same step order as UpdateSyncTxRFPower, applied to LowCut with OldLowCut,
        /// NeedToSyncLowCut and the lowCut fields.
        /// </summary>
        private void UpdateSyncLowCut(RenlatoChannel channel, Slot oldValue, Slot newValue, EnumToFriendlyNameConverter enumconverter, Style needToSyncColor, Style needToSyncBackgroundColor, Style syncedColor, Style isSyncBackgroundColor)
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
        /// Same step order as UpdateSyncTxRFPower, applied to the power switch mode with
        /// OldPowerSwitchMode, NeedToSyncPowerSwitchMode and the pwrSwitch fields.
        /// </summary>
        private void UpdateSyncPowerSwitchMode(RenlatoChannel channel, Slot oldValue, Slot newValue, EnumToFriendlyNameConverter enumconverter, Style needToSyncColor, Style needToSyncBackgroundColor, Style syncedColor, Style isSyncBackgroundColor)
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
        /// Same step order as UpdateSyncTxRFPower, applied to the transmitter lock with OldTxLock,
        /// NeedToSyncTxLock and the txLock fields.
        /// </summary>
        private void UpdateSyncTxLock(RenlatoChannel channel, Slot oldValue, Slot newValue, EnumToFriendlyNameConverter enumconverter, Style needToSyncColor, Style needToSyncBackgroundColor, Style syncedColor, Style isSyncBackgroundColor)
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
        private void UpdateSyncRFStanbyMode(RenlatoChannel channel, Slot oldValue, Slot newValue, EnumToFriendlyNameConverter enumconverter, Style needToSyncColor, Style needToSyncBackgroundColor, Style syncedColor, Style isSyncBackgroundColor)
        {
        }
        /// <summary>
        /// Same step order as UpdateSyncTxRFPower for the button mode, except that the preset and
        /// edit steps are skipped for Bodypack and HandHeld transmitters.
        /// </summary>
        private void UpdateSyncButtonMode(RenlatoChannel channel, Slot oldValue, Slot newValue, EnumToFriendlyNameConverter enumconverter, Style needToSyncColor, Style needToSyncBackgroundColor, Style syncedColor, Style isSyncBackgroundColor)
        {

            if (channel.Slot.IsLoadedPreset)
            {
                if (!oldValue.ButtonMode.Equals(newValue.ButtonMode))
                {
                    // For Bodypack or HandHeld, a changed value is not marked here. If the
                    // transmitter is neither Off nor Mute, the later steps still compare it,
                    // refresh OldTXButtonMode and repaint the field.
                    if (channel.Slot.TxType != TransmiterType.Bodypack && channel.Slot.TxType != TransmiterType.HandHeld)
                    {
                        channel.Slot.OldTXButtonMode = newValue.ButtonMode;
                        channel.btnMode.Text = enumconverter.Convert(channel.Slot.OldTXButtonMode, null, null, null).ToString();
                        channel.Slot.NeedToSyncButtonMode = true;
                        channel.btnMode.Style = needToSyncColor;
                        channel.btnModeParent.Style = needToSyncBackgroundColor;
                    }
                }
            }
            if (channel.Slot.IsEdited)
            {
                if (!oldValue.ButtonMode.Equals(newValue.ButtonMode))
                {
                    if (channel.Slot.TxType != TransmiterType.Bodypack && channel.Slot.TxType != TransmiterType.HandHeld)
                    {
                        channel.Slot.OldTXButtonMode = newValue.ButtonMode;
                        channel.btnMode.Text = enumconverter.Convert(channel.Slot.OldTXButtonMode, null, null, null).ToString();
                        channel.Slot.NeedToSyncButtonMode = true;
                        channel.btnMode.Style = needToSyncColor;
                        channel.btnModeParent.Style = needToSyncBackgroundColor;
                        return;
                    }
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
        /// Compares every setting of the previous and new slot. A changed setting is painted
        /// pending and Slot.Sync becomes NeedToSync; except for the name and the channel number,
        /// the new value also goes into that setting's Old* snapshot. An unchanged setting is
        /// painted synced only when the slot arrived already SyncOK; otherwise its current styles
        /// stay. Sync is never set back to SyncOK here.
        /// </summary>
        private void UpdateSyncStatusOfflineMode(RenlatoChannel channel, Slot oldValue, Slot newValue, Style needToSyncColor, Style needToSyncBackgroundColor, Style syncedColor, Style isSyncBackgroundColor, bool isSynced)
        {
            // Nothing is repainted when either slot is null, as on the first assignment, where the
            // old value is the null default.
            if (oldValue == null || newValue == null)
                return;
            // A name change counts only when both names are set; a name going to or from null is
            // not flagged.
            if (oldValue.Name != null && newValue.Name != null && !oldValue.Name.Equals(newValue.Name))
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

            // The channel cell uses a direct Background brush instead of a Style. A brush set
            // locally takes precedence over any background the style sets, so the synced branch
            // clears it before its Style repaints the cell.
            if (oldValue.RfChannel.ChannelNumber != newValue.RfChannel.ChannelNumber)
            {
                channel.channelNumber.Style = needToSyncColor;
                channel.ChannelBackgroundColor  = "#FF465561";
                channel.channelNumberParent.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF465561"));
               
                // The channel number has no Old* snapshot, so only the pending look and Sync
                // record the change.
                channel.Slot.Sync = SyncStatus.NeedToSync;
            }
            else if (isSynced)
            {
                channel.ChannelBackgroundColor = "#e3e3e3";
                channel.channelNumber.Style = syncedColor;
                channel.channelNumberParent.ClearValue(Border.BackgroundProperty);
                channel.channelNumberParent.Style = isSyncBackgroundColor;
            }


            // A change in gain lock alone also flags the gain cell, but only OldTxPreampGain is
            // recorded.
            if (!oldValue.TxPreampGain.Equals(newValue.TxPreampGain)
                || !oldValue.TxGainLock.Equals(newValue.TxGainLock))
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

            // Example: a slot arrives SyncOK and differs only in LowCut. lowCut is painted pending
            // and Sync becomes NeedToSync. Every other field passes its check and is painted
            // synced, because isSynced was captured as true.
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

        #region not use but keep it for reference


        /// <summary>
        /// Paints the name pending or synced by comparing Name with OldName rather than with the
        /// previous slot. An edit that changes the name sets NeedToSynName to whether the two
        /// differ. Otherwise, unless the transmitter is Off or Mute, a set flag is re-evaluated the
        /// same way, and a clear flag leaves the display alone.
        /// </summary>
        private void UpdateSyncName(RenlatoChannel channel, Slot oldValue, Slot newValue, EnumToFriendlyNameConverter enumconverter, Style needToSyncColor, Style needToSyncBackgroundColor, Style syncedColor, Style isSyncBackgroundColor)
        {
            if (channel.Slot.IsEdited && !oldValue.Name.Equals(newValue.Name))
            {
                // Matching OldName clears the flag, so renaming back to the stored name undoes the
                // pending state.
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
            else
            {
                // Off or Mute returns before the flag is checked, leaving the name styles
                // unchanged.
                if (channel.Slot.TxStatus == TxStatus.Off || channel.Slot.TxStatus == TxStatus.Mute)
                    return;
                if (channel.Slot.NeedToSynName)
                {
                    if (channel.Slot.Name.Equals(channel.Slot.OldName))
                    {
                        channel.slotName.Style = syncedColor;
                        channel.slotNameParent.Style = isSyncBackgroundColor;
                        newValue.NeedToSynName = false;
                    }
                    else if (!channel.Slot.Name.Equals(channel.Slot.OldName))
                    {
                        channel.slotName.Style = needToSyncColor;
                        channel.slotNameParent.Style = needToSyncBackgroundColor;
                        newValue.NeedToSynName = true;

                    }
                }

            }
        }

        /// <summary>
        /// Online handling for the channel number. A preset load or an edit with a changed number
        /// marks the field pending and sets NeedToSyncChannelNumber. Otherwise a set flag is
        /// cleared and the field is painted synced. It never writes the channel number text, and
        /// SlotDataChanged derives Sync from the flag afterwards.
        /// </summary>
        private void UpdateSyncChannelNumber(RenlatoChannel channel, Slot oldValue, Slot newValue, EnumToFriendlyNameConverter enumconverter, Style needToSyncColor, Style needToSyncBackgroundColor, Style syncedColor, Style isSyncBackgroundColor)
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

            // Unlike the per-field helpers, only Off holds the flag here; a muted transmitter
            // still has it cleared.
            if (channel.Slot.NeedToSyncChannelNumber && channel.Slot.TxStatus != TxStatus.Off)
            {
                channel.channelNumber.Style = syncedColor;
                channel.channelNumberParent.Style = isSyncBackgroundColor;
                newValue.NeedToSyncChannelNumber = false;
            }
        }
        /// <summary>
        /// Same step order as UpdateSyncTxRFPower for the preamp gain, but with no Off or Mute
        /// step. Its text comes from a multi-value converter fed a two-element array: the gain
        /// snapshot and the new slot's Pad.
        /// </summary>
        private void UpdateSyncTXGain(RenlatoChannel channel, Slot oldValue, Slot newValue, IMultiValueConverter enumconverter, Style needToSyncColor, Style needToSyncBackgroundColor, Style syncedColor, Style isSyncBackgroundColor)
        {

            if (channel.Slot.IsLoadedPreset)
            {
                if (!oldValue.TxPreampGain.Equals(newValue.TxPreampGain))
                {
                    channel.Slot.OldTxPreampGain = newValue.TxPreampGain;
                    channel.txGain.Text = enumconverter.Convert(new object[] { channel.Slot.OldTxPreampGain, newValue.Pad }, null, null, null).ToString();
                    channel.Slot.NeedToSyncTxPreampGain = true;
                    channel.txGain.Style = needToSyncColor;
                    channel.txGainParent.Style = needToSyncBackgroundColor;
                }

            }
            if (channel.Slot.IsEdited)
            {
                if (!oldValue.TxPreampGain.Equals(newValue.TxPreampGain))
                {
                    channel.Slot.OldTxPreampGain = newValue.TxPreampGain;
                    channel.txGain.Text = enumconverter.Convert(new object[] { channel.Slot.OldTxPreampGain, newValue.Pad }, null, null, null).ToString();
                    channel.Slot.NeedToSyncTxPreampGain = true;
                    channel.txGain.Style = needToSyncColor;
                    channel.txGainParent.Style = needToSyncBackgroundColor;
                    return;
                }

            }

            // With no Off or Mute step before this check, a muted or switched-off transmitter
            // still has its gain compared and repainted.
            if (channel.Slot.NeedToSyncTxPreampGain)
            {
                if (!channel.Slot.OldTxPreampGain.Equals(newValue.TxPreampGain))
                {
                    channel.txGain.Style = needToSyncColor;
                    channel.txGain.Text = enumconverter.Convert(new object[] { channel.Slot.OldTxPreampGain, newValue.Pad }, null, null, null).ToString();
                    channel.txGainParent.Style = needToSyncBackgroundColor;
                }
                else
                {
                    channel.txGain.Style = syncedColor;
                    channel.txGainParent.Style = isSyncBackgroundColor;
                    channel.Slot.OldTxPreampGain = newValue.TxPreampGain;
                    channel.txGain.Text = enumconverter.Convert(new object[] { channel.Slot.OldTxPreampGain, newValue.Pad }, null, null, null).ToString();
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
                channel.txGain.Text = enumconverter.Convert(new object[] { channel.Slot.OldTxPreampGain , newValue.Pad}, null, null, null).ToString();
                channel.Slot.NeedToSyncTxPreampGain = false;
            }
        }


        #endregion
        #endregion
        #region private attributes
        /// <summary>
        /// Shared by all instances and named after the declaring type, found through reflection.
        /// SlotDataChanged uses it to record the exceptions it swallows.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

    }
}
