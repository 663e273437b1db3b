/*
 * WPF converter, usable inline as a XAML markup extension, that makes an element visible only for
 * Move and Cut command steps and hides it for every other step type.
 */
using Seltevik.App.Core;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Seltevik.App.Core.Converter
{
    public class CommandStepMoveToVisibilityConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Returning itself lets XAML use the converter directly, without a declared resource.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws if the bound value is null or not a CommandStepType.
            var v = (CommandStepType)value;

            if (v == CommandStepType.Move || v == CommandStepType.Cut) return Visibility.Visible;

            // Hidden keeps the element's layout space, unlike Collapsed.
            return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
