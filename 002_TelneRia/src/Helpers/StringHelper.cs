/*
 * Two character-by-character string cleanups.
 */
namespace Telneria.Helpers
{
    public static class StringHelper
    {
        /// <summary>
        /// Drops every character from a '&lt;' through the next '&gt;', brackets included; for
        /// example, "a&lt;b&gt;c" gives "ac". An unclosed '&lt;' drops the rest of the string, and
        /// a stray '&gt;' is dropped too.
        /// </summary>
        public static string DeHTMLize(string s)
        {
            string result = "";
            bool inside = false;
            foreach (char c in s)
            {
                if (c == '<') inside = true;
                else if (c == '>') inside = false;
                else if (!inside)
                {
                    result += c;
                }
            }
            return result;
        }
        public static string RemoveSlashChars(string s)
        {
            var str = string.Empty;
            for (int i = 0; i < s.Length; i++)
            {
                // A character with code 92 and the character after it are replaced by one space.
                // If that character is last, it still yields a space.
                if (s[i] == 92)
                {
                    str += " ";
                    i++;
                }
                else
                {
                    str += s[i];
                }
            }
            return str;
        }
    }
}
