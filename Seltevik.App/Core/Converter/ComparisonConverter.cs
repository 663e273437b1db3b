/*
 * Turns a value into a bool for whether it equals the converter parameter, and turns true back
 * into that parameter.
 */
using System;
using System.Windows.Data;

namespace Seltevik.App.Core.Converter
{
    public class ComparisonConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value yields null rather than false.
            return value?.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // False or null leaves the source untouched through Binding.DoNothing.
            return (value?.Equals(true) ?? false) ? parameter : Binding.DoNothing;
        }
    }
}
