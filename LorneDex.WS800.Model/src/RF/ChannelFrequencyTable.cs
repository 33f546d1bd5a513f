using System;
using System.Collections.Generic;
using System.Globalization;

namespace LorneDex.WS800.Model.RF
{
    /// <summary>
    /// The channel plan of the receiver in use. Init rebuilds it; ActiveChannel holds the label of
    /// each channel and ChannelList the same channels with their frequencies, both indexed by the
    /// channel number counted from 0.
    /// A WS800 plan lies in one of eight UHF bands, chosen by pllMode / 3, and pllMode % 3 shifts
    /// it (0 none, 1 down, 2 up by ShiftStep MHz). Its channels are spread evenly over 24 MHz from
    /// 1 MHz above the band's lower edge: 1.5 MHz apart for 16 channels and 0.75 MHz for 32, so
    /// channel n of 16 sits on channel 2n - 1 of 32. Channels are labelled 1, 2, 3 and so on.
    /// For example, pllMode 0 with 16 channels gives 903.0, 904.5, ... 925.5 MHz.
    /// The 2.4 GHz receivers (verbose) are scanned over 83 frequencies, 2400 to 2482 MHz, each
    /// labelled with its frequency in MHz.
    /// </summary>
    public class ChannelFrequencyTable
    {
        /// <summary>
        /// Lower edge in MHz of each band, in pllMode / 3 order: 902-928, 712-737, 605-631,
        /// 486-511, 917-943, 806-832, 573-598 and 563-588 MHz.
        /// </summary>
        private static readonly double[] BandStart = { 902, 712, 605, 486, 917, 806, 573, 563 };

        private const double FirstChannelOffset = 1.0;
        private const double PlanWidth = 24.0;
        private const double ShiftStep = 0.5;
        private const int ScanBase = 2400;
        private const int ScanCount = 83;

        private static readonly ChannelFrequencyTable Current = new ChannelFrequencyTable();

        private ChannelFrequencyTable()
        {
        }

        public static List<string> ActiveChannel { get; private set; } = new List<string>();

        public static List<RFDataModel> ChannelList { get; private set; } = new List<RFDataModel>();

        /// <summary>
        /// Rebuilds the plan. channelCount and pllMode are ignored when verbose is set. A band
        /// past the eight known ones gives frequencies of 0, as the band is unknown.
        /// </summary>
        public static ChannelFrequencyTable Init(int channelCount, int pllMode, bool verbose)
        {
            var labels = new List<string>();
            var channels = new List<RFDataModel>();
            if (verbose)
            {
                for (var i = 0; i < ScanCount; i++)
                {
                    Add(labels, channels, i, (ScanBase + i).ToString(CultureInfo.InvariantCulture), ScanBase + i);
                }
            }
            else if (channelCount > 0)
            {
                var band = pllMode / 3;
                var spacing = PlanWidth / channelCount;
                var shift = (BandShiftEnum)(pllMode % 3);
                var start = FirstChannelOffset + (shift == BandShiftEnum.Low ? -ShiftStep : shift == BandShiftEnum.High ? ShiftStep : 0);
                for (var i = 0; i < channelCount; i++)
                {
                    var frequency = band >= 0 && band < BandStart.Length
                        ? Math.Round(BandStart[band] + start + i * spacing, 3)
                        : 0;
                    Add(labels, channels, i, (i + 1).ToString(CultureInfo.InvariantCulture), frequency);
                }
            }

            ActiveChannel = labels;
            ChannelList = channels;
            return Current;
        }

        private static void Add(List<string> labels, List<RFDataModel> channels, int number, string label, double frequency)
        {
            labels.Add(label);
            channels.Add(new RFDataModel
            {
                ChannelNumber = number,
                ChannelNumberString = label,
                Frequency = frequency
            });
        }
    }
}
