/*
 * Holds one shared, static string key for the app's code.
 */
using System.Security.Cryptography;

namespace Telneria.Constants
{
    public static class Constants
    {
        /// <summary>
        /// Static and not readonly, so any caller can reassign it.
        /// </summary>
        public static string asciiKey = "<ASCII_KEY_PLACEHOLDER>";

    }
}
