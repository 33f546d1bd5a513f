/*
 * A WPF binding converter that subtracts an offset from an int index. The offset is 1 by default.
 * Any other value passes through unchanged, and converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace LorneDex.WS800.Common.Converter
{
    public class DecreaseIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var index = value as int?;
            // Only a boxed int parameter counts. A XAML string such as "2" is not an int, so the
            // offset stays 1.
            var offset = parameter as int? ?? 1;
            return index.HasValue ? index - offset : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
