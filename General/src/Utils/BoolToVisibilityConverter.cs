/*
 * Turns a bool into Visibility for one-way bindings; passing any converter parameter inverts the
 * result.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace General.Utils
{
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool b = (bool)value;
            // The parameter's value is ignored: even "false" inverts the result.
            if (parameter != null)
            {
                b = !b;
            }
            return b ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
