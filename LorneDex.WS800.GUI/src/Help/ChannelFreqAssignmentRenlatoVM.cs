/*
 * Builds the data for a channel-to-frequency chart: one ChannelRef per channel, each with a colour
 * brush and the frequencies that the reference table maps to it. Close shuts whichever window is
 * passed as the command parameter.
 */
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.View.Help;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.RF;
using LorneDex.WS800.Model.Slot;
using LorneDex.WS800.Repository.Command;
using LorneDex.WS800.Repository.Threading;
using LorneDex.WS800.Common.MVVM;
using GalaSoft.MvvmLight.Messaging;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace LorneDex.WS800.GUI.ViewModel.HelpMenu
{
    public class ChannelFreqAssignmentRenlatoVM
    {
        public List<ChannelRef> Channels { get; set; }

        public ChannelFreqAssignmentRenlatoVM(RenlatoChannelMode mode)
        {
            this.Channels = new List<ChannelRef>();

            // pass to generate color value of each rf channel - no error checking
            ChannelFrequencyTable.Init(0, 0, true);

            // Wide mode gives 8 channels and any other mode gives 16, numbered from 1.
            for(int i = 1; i <= (mode == RenlatoChannelMode.Wide ? 8 : 16); i++)
                this.Channels.Add(new ChannelRef(i));

            foreach(var pair in RenlatoRFReferences.GetTable())
            {
                // Table values are one-based channel numbers, so each must lie within the channel
                // count or the List indexer throws. Keys are offsets added to 2400; for example,
                // key 12 with value 3 appends 2412 to Channels[2].
                this.Channels[pair.Value-1].Freq.Add(pair.Key + 2400);
            }
        }

        public ICommand Close
        {
            get
            {
                return new RelayCommand(e =>
                    {
                        (e as Window)?.Close();
                    });
            }
        }

        public class ChannelRef
        {
            public ChannelRef(int i)
            {
                this.Channel = i;
                // ChannelColors is indexed by the one-based channel number, and BrushConverter
                // parses its string into the brush.
                this.Color = (Brush)new BrushConverter().ConvertFromString(RenlatoRFReferences.ChannelColors[i]);
                this.Freq = new List<int>();
            }

            public int Channel { get; set; }

            public Brush Color { get; set; }

            public List<int> Freq { get; set; }
        }
    }
}
