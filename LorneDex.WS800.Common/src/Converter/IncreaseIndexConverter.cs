/*
 * Shows an index shifted by an offset, 1 by default, so 0 displays as 1.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace LorneDex.WS800.Common.Converter
{
	public class IncreaseIndexConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			int? orgIndex = value as int?;
			// Only a boxed int parameter is used; a string parameter from XAML falls back to 1.
			int increaseValue = parameter as int? ?? 1;
			// -1000 displays as empty text, and any value that is not an int passes through
			// unchanged.
			if (orgIndex == -1000)
			{
				return "";
			}
			if (orgIndex == null)
			{
				return value;
			}
			return orgIndex + increaseValue;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

	}
}
