using LorneDex.WS800.Model.RF;

namespace LorneDex.WS800.Model.Slot
{
    /// <summary>
    /// The RF channel of a slot. ChannelNumber counts from 0; the raw signal values are kept in
    /// RfSignalA/B and the scaled ones in RfSignalAX/BX.
    /// </summary>
    public class Channel
    {
        public Channel()
        {
        }

        public Channel(int channelNumber, int rfSignalA, int rfSignalB, int rfClipA, int rfClipB)
        {
            ChannelNumber = channelNumber;
            RfSignalA = rfSignalA;
            RfSignalB = rfSignalB;
            RfClipA = rfClipA;
            RfClipB = rfClipB;
        }

        public int ChannelNumber { get; set; }

        /// <summary>
        /// The label of ChannelNumber in the current ChannelFrequencyTable, so it compares equal
        /// to the ActiveChannel entries. A number outside the table shows as ChannelNumber + 1.
        /// </summary>
        public string ChannelNumberString
        {
            get
            {
                var labels = ChannelFrequencyTable.ActiveChannel;
                return ChannelNumber >= 0 && ChannelNumber < labels.Count
                    ? labels[ChannelNumber]
                    : (ChannelNumber + 1).ToString();
            }
        }

        public int RfSignalA { get; set; }

        public int RfSignalB { get; set; }

        public int RfSignalAX { get; set; }

        public int RfSignalBX { get; set; }

        public int RfClipA { get; set; }

        public int RfClipB { get; set; }

        public double Frequency { get; set; }

        public Diversity Diversity { get; set; }
    }
}
