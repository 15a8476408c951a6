/*
 * Formats a whole number of seconds as minutes and two-digit seconds for one-way data binding.
 */
using System;
using System.Windows.Data;

namespace General.Utils
{
    public class IntToTimeConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, 
            System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed int, or the cast throws.
            int time = (int)value;
            if (time < 0)
                return "";
            // For 125 this gives "2:05". Minutes are not capped, so 3600 gives "60:00".
            return String.Format("{0}:{1}", time / 60, (time % 60).ToString("D2"));
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
