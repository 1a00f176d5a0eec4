/*
 * Looks up localized strings in the app resources for code through Translate and for XAML, where
 * element content sets Text. ChangeLanguage hands a new culture to the shared
 * LocalizationResourceManager, and Languages lists the cultures on offer.
 */
using Telneria.Models.Api;
using Telneria.Resources.I18n;
using Telneria.ViewModels;
using System;
using System.Collections.Generic;
using System.Text;
using Telneria.Resources.Strings;
using System.Resources;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Helpers
{
    [ContentProperty(nameof(Text))]
    public class TranslationHelper : IMarkupExtension
    {
        private const string ResourceId = "Telneria.Resources.Strings.AppResources";
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // A missing Text yields an empty string, and a key with no resource falls back to
            // showing the key itself.
            if (this.Text == null)
            {
                return "";
            }

            string i18nString = Translate(Text);
            if (i18nString == null)
            {
                i18nString = this.Text;
            }
            return i18nString;
        }

        public static string Translate(string key)
        {
            // ResourceManager returns null for an unknown key, and a null AppResources.Culture
            // makes it use the current UI culture.
            return AppResources.ResourceManager.GetString(key, AppResources.Culture);
        }

        internal static void ChangeLanguage(LanguageOption selectedLanguage)
        {
            // An unknown locale name makes the CultureInfo constructor throw
            // CultureNotFoundException before anything is changed.
            var culture = new CultureInfo(selectedLanguage.Locale);
            LocalizationResourceManager.Instance.SetCulture(culture);
        }
        /// <summary>
        /// Each pair is a culture name and the resource key for that language's display name.
        /// </summary>
        public readonly static List<(string, string)> Languages = new List<(string, string)> {
            ("it-IT", "generic_italian"),
            ("es-ES", "generic_spanish"),
            ("en-GB", "generic_english"),
            ("uk-UA", "generic_ukrainian"),
            ("fr", "generic_french"),
            ("ru-RU", "generic_russian"),
            ("ro-RO", "generic_romanian"),
            ("pl-PL", "generic_polish"),
            ("bs-Latn-BA", "generic_bosnian"),
            ("de-DE", "generic_deutsch"),
            ("nl-NL", "generic_dutch"),
            ("tr-TR", "generic_turkish")
        };
    }
}
