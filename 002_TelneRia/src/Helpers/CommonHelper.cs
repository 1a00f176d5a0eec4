using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Telneria.Helpers
{
    public static partial class CommonHelper
    {
        /// <summary>A second tap within this time of the last one is ignored.</summary>
        private const int DOUBLE_CLICK_MS = 500;

        private static DateTime _lastClick = DateTime.MinValue;

        private static readonly Regex UsernameRegex = new Regex("^[A-Za-z0-9._-]{4,30}$");

        /// <summary>
        /// Runs the action of a tap unless another tap ran one a moment ago, so a double tap does
        /// not open the same page twice.
        /// </summary>
        public static void ManageDoubleClick(Action action)
        {
            var now = DateTime.UtcNow;
            if ((now - _lastClick).TotalMilliseconds < DOUBLE_CLICK_MS)
                return;

            _lastClick = now;
            action();
        }

        /// <summary>"generic ok" becomes "Generic Ok", whatever the current culture.</summary>
        public static string ToInvarianTitleCase(this string text)
        {
            return text == null ? null : CultureInfo.InvariantCulture.TextInfo.ToTitleCase(text.ToLowerInvariant());
        }

        public static bool containsOnlyDigits(string text)
        {
            return !string.IsNullOrEmpty(text) && text.All(char.IsDigit);
        }

        /// <summary>
        /// A username the user chose: 4 to 30 letters, digits, dots, dashes or underscores. An
        /// account created from an e-mail address does not pass, so its user picks one.
        /// </summary>
        public static bool IsValidUsername(string username)
        {
            return username != null && UsernameRegex.IsMatch(username);
        }
    }
}
