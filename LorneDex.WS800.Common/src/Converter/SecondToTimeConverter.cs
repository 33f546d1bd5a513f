/*
 * Formats a whole number of seconds as a single unit, rounded down, labelled with one of the six
 * settable words. A value that is not an int gives an empty string, and converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace LorneDex.WS800.Common.Converter
{
    public class SecondToTimeConverter : IValueConverter
    {
        public string Second { set; get; }
        public string Minute { set; get; }
        public string Hour { set; get; }
        public string Seconds { set; get; }
        public string Minutes { set; get; }
        public string Hours { set; get; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var seconds = value as int?;
            if (!seconds.HasValue) return "";

            if (seconds < 60)
            {
                return seconds + " " + (seconds == 1 ? Second : Seconds);
            }
            if (seconds < 3600)
            {
                // Integer division truncates: 90 gives 1 plus Minute, 3599 gives 59 plus Minutes,
                // and 5400 gives 1 plus Hour. An unset label leaves only the number and a space.
                return seconds / 60 + " " + (seconds / 60 == 1 ? Minute : Minutes);
            }
            return seconds / 60 / 60 + " " + (seconds / 60 / 60 == 1 ? Hour : Hours);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
