using System.Collections.Generic;
using LorneDex.WS800.Model.Slot;

namespace LorneDex.WS800.Model.RF
{
    /// <summary>
    /// The channel plan of the 2.4 GHz (Renlato and Dialog10) receivers. Each channel uses four
    /// frequencies, one in each of four 20 MHz blocks starting at 2402, 2422, 2442 and 2462 MHz.
    /// Wide mode has 8 channels 2 MHz apart in each block, Narrow mode 16 channels 1 MHz apart.
    /// For example, channel 3 in Wide mode uses 2406, 2426, 2446 and 2466 MHz.
    /// </summary>
    public static class RenlatoRFReferences
    {
        private const int BlockCount = 4;
        private const int FirstOffset = 2;
        private const int BlockWidth = 20;

        private static readonly Dictionary<int, int> WideTable = BuildTable(8, 2);
        private static readonly Dictionary<int, int> NarrowTable = BuildTable(16, 1);

        private static Dictionary<int, int> _table = WideTable;

        /// <summary>
        /// One colour per channel, keyed by the channel number 1 to 16, as "#RRGGBB".
        /// </summary>
        public static IReadOnlyDictionary<int, string> ChannelColors { get; } = new Dictionary<int, string>
        {
            { 1, "#E6194B" },
            { 2, "#3CB44B" },
            { 3, "#FFE119" },
            { 4, "#4363D8" },
            { 5, "#F58231" },
            { 6, "#911EB4" },
            { 7, "#42D4F4" },
            { 8, "#F032E6" },
            { 9, "#BFEF45" },
            { 10, "#FABED4" },
            { 11, "#469990" },
            { 12, "#DCBEFF" },
            { 13, "#9A6324" },
            { 14, "#FFFAC8" },
            { 15, "#800000" },
            { 16, "#000075" }
        };

        /// <summary>
        /// The table of the current mode. Key: frequency offset from 2400 MHz; value: the channel
        /// number, counted from 1, that uses that frequency.
        /// </summary>
        public static Dictionary<int, int> GetTable()
        {
            return _table;
        }

        /// <summary>
        /// Selects the table that GetTable returns. Wide mode is used until this is called.
        /// </summary>
        public static void SetMode(RenlatoChannelMode mode)
        {
            _table = mode == RenlatoChannelMode.Narrow ? NarrowTable : WideTable;
        }

        private static Dictionary<int, int> BuildTable(int channelCount, int spacing)
        {
            var table = new Dictionary<int, int>();
            for (var block = 0; block < BlockCount; block++)
            {
                for (var channel = 1; channel <= channelCount; channel++)
                {
                    table.Add(FirstOffset + block * BlockWidth + (channel - 1) * spacing, channel);
                }
            }
            return table;
        }
    }
}
