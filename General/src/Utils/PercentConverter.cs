/*
 * Converts between a double and its percent text. Convert rounds to a whole number and appends %,
 * so 37.6 gives "38%". ConvertBack strips % and parses an int, returning 0 when parsing fails.
 */
using System;
using System.Windows.Data;

namespace General.Utils
{
    public class PercentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Math.Round((double)value, 0) + "%";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string str = (string) value;
            str = str.Replace("%", "");
            int res ;
            int.TryParse(str, out res);
            return res;
        }
    }
}
