/*
 * XAML converter that is also its own markup extension, so it can be used inline; conversion
 * ignores the bound value and formats the converter parameter instead.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Converters
{
    public class StringConverter : IValueConverter, IMarkupExtension
    {
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // Each backslash-n character pair becomes a real newline, then the text is uppercased
            // using the current culture. A null parameter or one that is not a string throws.
            return ((string)parameter).Replace("\\n", "\n").ToUpper();
        }

        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
