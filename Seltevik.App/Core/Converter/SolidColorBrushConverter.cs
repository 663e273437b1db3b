/*
 * Passes a SolidColorBrush through unchanged in both directions and replaces any other value, null
 * included, with a new transparent brush, so a binding never receives a non-brush.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Seltevik.App.Core.Converter
{
    public class SolidColorBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var returnBrush = value as SolidColorBrush;

            if (returnBrush != null)
            {
                return returnBrush;
            }

            // Example: a bound string or null arrives here and becomes a fresh transparent brush.
            return new SolidColorBrush(Colors.Transparent);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var returnBrush = value as SolidColorBrush;

            if (returnBrush != null)
            {
                return returnBrush;
            }

            // ConvertBack follows the same rule, so a non-brush written back stores a transparent
            // brush.
            return new SolidColorBrush(Colors.Transparent);
        }
    }
}
