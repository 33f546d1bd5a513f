/*
 * Maps the transmitter type and a bool parameter to visibility in the same way as
 * TxTypeConditionConverter. The difference is that it uses Collapsed, so a hidden element gives up
 * its layout space. Types outside the four listed stay Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using LorneDex.WS800.Model.Slot;

namespace LorneDex.WS800.Common.Converter
{
	public class TxTypeRenlatoConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// A parameter that is null or not "True" or "False" throws here.
			var param = bool.Parse(parameter.ToString());
			var txType = (TransmiterType)value;
			var visible = Visibility.Visible;
			switch (txType)
			{
				case TransmiterType.Boundary:
				case TransmiterType.Podium:
					visible = param ? Visibility.Collapsed : Visibility.Visible;
					break;

				case TransmiterType.HandHeld:
				case TransmiterType.Bodypack:
					visible = param ? Visibility.Visible : Visibility.Collapsed;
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
