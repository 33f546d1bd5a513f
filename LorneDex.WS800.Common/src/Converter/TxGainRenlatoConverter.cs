/*
 * Maps a level to a gain label offset by 20 dB. Only values[0] is read, and the pad value plays no
 * part in Convert. ConvertBack reverses the offset: "-20" and "-10" give levels 0 and 10 with the
 * pad on, and any other label is parsed and raised by 20 with the pad off.
 */
using LorneDex.WS800.Model.Slot;
using log4net;
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;

namespace LorneDex.WS800.Common.Converter
{
	public class TxGainRenlatoConverter : IMultiValueConverter
	{
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			var level = int.Parse(values[0].ToString());
			if (level == 0)
				return "-20 dB";
			if (level == 10)
				return "-10 dB";
			if (level == 20)
				return "0 dB";
			// Any other level is shifted down by 20: 26 gives "+6 dB".
			return "+" + (level - 20) + " dB";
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
			// "+6 dB" parses to 6 and returns level 26, matching Convert.
			return new object[] { int.Parse(val) + 20, AudioPad.Off };
		}
	}
}
