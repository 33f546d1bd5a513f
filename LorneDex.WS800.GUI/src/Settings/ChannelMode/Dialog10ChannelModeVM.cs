/*
 * Channel mode settings for a Dialog10 receiver, whose channel mode lives on slot 0 only: loading
 * copies slot 0's ChannelMode into Mode, and saving writes Mode back to that slot.
 */
using System.Windows;
using LorneDex.WS800.Common.MVVM;

namespace LorneDex.WS800.GUI.ViewModel.Settings.ChannelMode
{
    internal class Dialog10ChannelModeVM : ChannelModeVM
    {
        public Dialog10ChannelModeVM(Window window, Model.Receiver receiver) : base(window, receiver) { }

        protected override void SetModeChannel(Model.Receiver rx)
        {
            Mode = rx.Slots[0].ChannelMode;
        }

        public override void SaveModeChannelTypeReceiver(Model.Receiver receiver)
        {
            receiver.Slots[0].ChannelMode = Mode;
        }
    }//class Dialog10ChannelModeVM
}
