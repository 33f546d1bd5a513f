using LorneDex.WS800.Model.Slot;
using System;
using System.Globalization;
using System.Windows.Data;

namespace LorneDex.WS800.Common.Converter
{
	/// <summary>
	/// Returns true straight away unless values[0] is true. Otherwise Boundary and Podium return
	/// whether the parameter is "True", and HandHeld and Bodypack return the opposite. Anything
	/// else returns false.
	/// </summary>
	public class TxTypeConditionMultiConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			var param = values[0] as bool?;
			if(param != true)
			{
				return true;
			}
			var txType = values[1] as TransmiterType?;
			// A string is compared here, so only the exact string "True" counts; a boxed bool true
			// gives false.
			var p = bool.TrueString.Equals(parameter);
			if (txType.HasValue)
			{
				switch (txType.Value)
				{
					case TransmiterType.Boundary:
					case TransmiterType.Podium:
						 return true.Equals(p);

					case TransmiterType.HandHeld:
					case TransmiterType.Bodypack:
						return !true.Equals(p);
				}
			}
			return false;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
