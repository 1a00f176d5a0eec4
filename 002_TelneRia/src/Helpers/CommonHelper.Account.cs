using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Telneria.Helpers
{
    /// <summary>Checks of what is typed in the account forms, and the device challenge of a QR code.</summary>
    public static partial class CommonHelper
    {
        private static readonly Regex EmailRegex =
            new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.IgnoreCase);

        /// <summary>A device code: letters and digits, maybe joined by dashes (e.g. SC4-123456).</summary>
        private static readonly Regex SerialNumberRegex = new Regex("^[A-Za-z0-9]+(-[A-Za-z0-9]+)*$");

        private const int MIN_PIN_LENGTH = 4;
        private const int MAX_PIN_LENGTH = 10;

        private static readonly string[] CodeKeys = { "deviceCode", "code", "serial", "serialNumber" };
        private static readonly string[] PinKeys = { "pin", "devicePin", "pinUnlock" };

        public static bool BIsValidEmail(string email)
        {
            return !string.IsNullOrWhiteSpace(email) && EmailRegex.IsMatch(email.Trim());
        }

        public static bool BisValidSerialNumber(string serialNumber)
        {
            return !string.IsNullOrWhiteSpace(serialNumber) && SerialNumberRegex.IsMatch(serialNumber.Trim());
        }

        /// <summary>A PIN is 4 to 10 digits.</summary>
        public static bool BisValidPinUnlock(string pin)
        {
            return pin != null && pin.Length >= MIN_PIN_LENGTH && pin.Length <= MAX_PIN_LENGTH && containsOnlyDigits(pin);
        }

        /// <summary>
        /// The device code in the challenge a device's QR code carries: either named
        /// (…?deviceCode=SC4-123456&amp;pin=4821) or first of "code;pin" (also "code|pin",
        /// "code pin", "code,pin"). Null when there is none.
        /// </summary>
        public static string GetDeviceCodeFromChallenge(string challenge)
        {
            var named = GetChallengeValue(challenge, CodeKeys);
            if (named != null)
                return named;

            var parts = SplitChallenge(challenge);
            return parts.Length > 0 ? parts[0] : null;
        }

        /// <summary>The PIN in the challenge a device's QR code carries (see GetDeviceCodeFromChallenge).</summary>
        public static string GetDevicePinFromChallenge(string challenge)
        {
            var named = GetChallengeValue(challenge, PinKeys);
            if (named != null)
                return named;

            var parts = SplitChallenge(challenge);
            return parts.Length > 1 ? parts[parts.Length - 1] : null;
        }

        private static string[] SplitChallenge(string challenge)
        {
            if (string.IsNullOrWhiteSpace(challenge))
                return new string[0];

            return challenge.Trim()
                .Split(new[] { ';', '|', ',', ' ', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>The value of the first of the keys found as key=value in the challenge.</summary>
        private static string GetChallengeValue(string challenge, string[] keys)
        {
            if (string.IsNullOrWhiteSpace(challenge) || !challenge.Contains("="))
                return null;

            var query = challenge.Contains("?") ? challenge.Substring(challenge.IndexOf('?') + 1) : challenge;
            var pairs = query.Split(new[] { '&', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new[] { '=' }, 2))
                .Where(p => p.Length == 2)
                .ToList();

            foreach (var key in keys)
            {
                var pair = pairs.FirstOrDefault(p => string.Equals(p[0].Trim(), key, StringComparison.OrdinalIgnoreCase));
                if (pair != null)
                    return Uri.UnescapeDataString(pair[1].Trim());
            }
            return null;
        }
    }
}
