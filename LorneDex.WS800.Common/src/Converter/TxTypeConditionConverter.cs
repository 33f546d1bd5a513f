/*
 * Chooses visibility from the transmitter type and a bool parameter. A parameter of true shows the
 * element for HandHeld and Bodypack and hides it for Boundary and Podium; false does the reverse.
 * Hidden keeps the element's layout space, and any other type stays Visible.
 */
using LorneDex.WS800.Model.Slot;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LorneDex.WS800.Common.Converter
{
	public class TxTypeConditionConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The parameter must read as "True" or "False", or bool.Parse throws.
			var param = bool.Parse(parameter.ToString());
			// The cast throws if the value is not a TransmiterType.
			var txType = (TransmiterType)value;
			var visible = Visibility.Visible;
			switch (txType)
			{
				case TransmiterType.Boundary:
				case TransmiterType.Podium:
					visible = param ? Visibility.Hidden : Visibility.Visible;
					break;

				case TransmiterType.HandHeld:
				case TransmiterType.Bodypack:
					visible = param ? Visibility.Visible : Visibility.Hidden;
					break;
			}
			return visible;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
