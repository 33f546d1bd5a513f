/*
 * Builds a tooltip showing two signal readings and their peaks. Each raw value v is shown as -80 +
 * v / 2.5, so 100 becomes -40.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace LorneDex.WS800.Common.Converter
{
	public class ToolTipRFMultiConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// Anything other than exactly four values gives the text "Error!" instead of throwing.
			if (values.Length != 4)
				return "Error!";
			// A value that is not a double becomes NaN and prints as NaN.
			var antA = values[0] as double? ?? double.NaN;
			var peekA = values[1] as double? ?? double.NaN;
			var antB = values[2] as double? ?? double.NaN;
			var peekB = values[3] as double? ?? double.NaN;
			return string.Format("RSSI A: {0}\n Peek value: {1}\nRSSI B: {2}\n Peek value: {3}",
				-80 + (antA / 2.5), -80 + (peekA / 2.5), -80 + (antB / 2.5), -80 + (peekB / 2.5));
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
