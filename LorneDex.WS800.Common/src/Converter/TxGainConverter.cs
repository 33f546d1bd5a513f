/*
 * Converts between a level and pad pair and a gain label, in both directions. With the pad off,
 * the level is shown directly: 5 gives "+5 dB" and 0 gives "0 dB". With the pad on, only "-10 dB"
 * or "-20 dB" appear. ConvertBack turns those two labels into the pad-on pairs (10 or 0) and
 * parses any other label with the pad off.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using LorneDex.WS800.Model.Slot;

namespace LorneDex.WS800.Common.Converter
{
	public class TxGainConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			var level = int.Parse(values[0].ToString());
			var pad = values[1] as AudioPad?;

			if (pad != AudioPad.On)
			{
				if (level != 0)
				{
					return "+" + level + " dB";
				}
				return level + " dB";
			}

			// With the pad on, any nonzero level shows as -10 dB.
			if (level != 0)
			{
				return "-10 dB";
			}
			return "-20 dB";
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			string val = value.ToString().Replace(" dB", "");
			if (val.Equals("-20"))
			{
				return new object[] { 0, AudioPad.On };
			}
			if (val.Equals("-10"))
			{
				return new object[] { 10, AudioPad.On };
			}
			// int.Parse accepts the leading sign, so "+5 dB" returns 5.
			return new object[] { int.Parse(val), AudioPad.Off };
		}
	}
}
