using System.Linq;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.RF;
using LorneDex.WS800.Model.Slot;
using Xunit;

namespace LorneDex.WS800.Tests
{
    /// <summary>
    /// The non-WPF parts of the channel frequency tables and the RF scan: the band table the WS800
    /// channel assignment switches between, the Dialog20 channel plan the scan ranks and the
    /// Dialog20 table lists.
    /// </summary>
    public class ChannelTableTests
    {
        /// <summary>
        /// The bands ChannelFrequencyAssignmentVM offers, in PLL / 3 order, as its labels give them.
        /// </summary>
        private static readonly (double Low, double High)[] OfferedBands =
        {
            (902, 928), (712, 737), (605, 631), (486, 511), (917, 943), (806, 832), (573, 598), (563, 588)
        };

        [Theory]
        [InlineData(ChannelMode.Stage)]
        [InlineData(ChannelMode.Conference)]
        public void Every_offered_band_puts_all_channels_inside_its_label_and_a_shift_moves_them(ChannelMode count)
        {
            for (var band = 0; band < OfferedBands.Length; band++)
            {
                ChannelFrequencyTable.Init((int)count, 3 * band, false);
                var plain = ChannelFrequencyTable.ChannelList.Select(c => c.Frequency).ToList();
                ChannelFrequencyTable.Init((int)count, 3 * band + 1, false);
                var down = ChannelFrequencyTable.ChannelList.Select(c => c.Frequency).ToList();

                Assert.Equal((int)count, plain.Count);
                Assert.All(plain, f => Assert.InRange(f, OfferedBands[band].Low, OfferedBands[band].High));
                Assert.All(plain.Zip(down), p => Assert.True(p.Second < p.First));
            }
        }

        /// <summary>
        /// The scan ranks each marker group by its four frequencies, read from the 83 scanned
        /// channels, and the Dialog20 table puts each frequency in row "channel - 1".
        /// </summary>
        [Theory]
        [InlineData(RenlatoChannelMode.Wide, 8)]
        [InlineData(RenlatoChannelMode.Narrow, 16)]
        public void Dialog20_channel_plan_gives_each_channel_four_scanned_frequencies(RenlatoChannelMode mode, int channels)
        {
            RenlatoRFReferences.SetMode(mode);
            try
            {
                var groups = RenlatoRFReferences.GetTable().GroupBy(p => p.Value).OrderBy(g => g.Key).ToList();

                Assert.Equal(Enumerable.Range(1, channels), groups.Select(g => g.Key));
                Assert.All(groups, g =>
                {
                    Assert.Equal(4, g.Count());
                    Assert.All(g, p => Assert.InRange(p.Key, 0, 82));
                });
            }
            finally
            {
                RenlatoRFReferences.SetMode(RenlatoChannelMode.Wide);
            }
        }
    }
}
