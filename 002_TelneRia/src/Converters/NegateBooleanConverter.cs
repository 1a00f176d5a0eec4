/*
 * Inverts a bound boolean in both directions. Because ProvideValue returns the converter itself,
 * XAML can use it directly as a markup extension.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Converters
{
    /// <summary>true becomes false and the other way round, both ways.</summary>
    public class NegateBooleanConverter : IValueConverter, IMarkupExtension
    {
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a true bool, including null or another type, converts to true.
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
