using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Helpers
{
    /// <summary>
    /// XAML markup {helpers:Translate key} (or Key=key): the text of the key in the current
    /// language, the key itself when it has no translation.
    /// </summary>
    [ContentProperty(nameof(Key))]
    public class TranslateExtension : IMarkupExtension<string>
    {
        public string Key { get; set; }

        public string ProvideValue(IServiceProvider serviceProvider)
        {
            if (Key == null)
            {
                return string.Empty;
            }
            return TranslationHelper.Translate(Key) ?? Key;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
