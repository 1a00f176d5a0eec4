namespace Telneria.Helpers
{
    /// <summary>
    /// String shortcuts the view models use: "key".Translate().
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// The text of the translation key in the current language.
        /// </summary>
        public static string Translate(this string key) => TranslationHelper.Translate(key);
    }
}
