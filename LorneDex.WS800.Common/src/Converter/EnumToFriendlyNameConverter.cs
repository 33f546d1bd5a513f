using System;
using System.Globalization;
using System.Windows.Data;
using LorneDex.WS800.Common.Helper;
using LorneDex.WS800.Common.Utilities;

namespace LorneDex.WS800.Common.Converter
{
    /// <summary>
    /// Shows an enum member by the localized text of its [Description("KEY")]; a member without one
    /// is shown by its name. Back: the shown text gives the member again.
    /// </summary>
    public class EnumToFriendlyNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var enumValue = value as Enum;
            return enumValue == null ? value : ConverterHelper.GetUIString(EnumUtils.GetEnumDescription(enumValue));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return EnumUtils.GetEnumFromDescription(value as string, targetType);
        }
    }
}
