/*
 * String helpers for moving between text and the bytes and values handled by StreamUtils: hex and
 * Base64 conversion, IP and MAC format checks, and parsing text into the boxed value type that
 * each StreamUtils.DataType expects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Syroot.BinaryData;

namespace Bluetooth.utils
{
    public static class StringExtensions
    {
        /// <summary>
        /// True for null, empty or whitespace-only strings.
        /// </summary>
        public static bool IsEmpty(this string s)
        {
            return string.IsNullOrWhiteSpace(s);
        }
        
        
        public static byte[] FromHex(this string hex)
        {
            // Accepts pairs of hex digits, each optionally prefixed by 0x or 0X and separated by
            // spaces, commas or dashes. An empty string also matches and yields an empty array.
            const string hexPattern = "^ *(?:(?:0x|0X)?[\\dabcdefABCDEF]{2} *[-,]? *)*$";
            var r = new Regex(hexPattern);
            
            if (!r.IsMatch(hex))
            {
                throw new InvalidCastException("Invalid hex string" + hex);            
            }

            // ToLower runs first so a 0X prefix is stripped too. For example, "0x0A, 0B-0c"
            // becomes "0a0b0c" and then the bytes 0A 0B 0C.
            hex = hex.ToLower().Replace("0x", string.Empty).Replace(",", string.Empty).Replace("-", string.Empty).Replace(" ", string.Empty);

            return Enumerable.Range(0, hex.Length)
                .Where(x => x % 2 == 0)
                .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                .ToArray();
        }
        public static string ToHex(this IEnumerable<byte> bytes)
        {
            // Produces lower-case pairs separated by single spaces, a form FromHex accepts back.
            return string.Join(" ", bytes.Select(b => b.ToString("x2")));
        }
        
        
        public static void CheckIp(this string ip)
        {
            // A null value passes without any check; only a non-null string must be a dotted quad.
            if (ip == null)
            {
                return;
            }
            
            const string pattern = @"^((25[0-5]|(2[0-4]|1\d|[1-9]|)\d)(\.(?!$)|$)){4}$";
            var r = new Regex(pattern);
            
            if (!r.IsMatch(ip))
            {
                throw new ArgumentException("Invalid Ip address");
            }
        }
        public static void CheckMac(this string mac)
        {
            if (mac == null)
            {
                return;
            }
            
            // Requires six colon-separated two-digit hex pairs in either case; dash separators are
            // rejected.
            const string pattern = "^([0-9A-Fa-f]{2}:){5}([0-9A-Fa-f]{2})$";
            var r = new Regex(pattern);
            
            if (!r.IsMatch(mac))
            {
                throw new ArgumentException("Invalid Mac address");
            }
        }


        
        /// <summary>
        /// Restores the padding that ToBase64 trims and maps the URL-safe '-' and '_' back to '+'
        /// and '/'. For example, "AQI" becomes "AQI=". A length leaving remainder 1 gets no
        /// padding, and Convert.FromBase64String rejects it.
        /// </summary>
        public static byte[] FromBase64(this string encodedString)
        {
            switch (encodedString.Length % 4)
            {
                case 2:
                    encodedString += "==";
                    break;
                case 3:
                    encodedString += "=";
                    break;
            }
 
            encodedString = encodedString.Replace('-', '+')
                .Replace('_', '/');
            return Convert.FromBase64String(encodedString);
        }
        /// <summary>
        /// Padding is always trimmed, so FromBase64 has to add it back. urlEncoded replaces '+' and
        /// '/' with '-' and '_'.
        /// </summary>
        public static string ToBase64(this byte[] data, bool urlEncoded = false)
        {
            var str = Convert.ToBase64String(data).TrimEnd('=');
            if (urlEncoded)
            {
                str = str.Replace('+', '-').Replace('/', '_');
            }

            return str;
        }


        

        /// <summary>
        /// Integer tags up to 16 bits give a boxed int, and INT_64, UINT_32 and UINT_64 give a
        /// boxed long, the types the StreamUtils write methods unbox. BYTES goes through FromHex,
        /// and NULL throws ArgumentOutOfRangeException.
        /// </summary>
        public static object Parse(this string source, StreamUtils.DataType type)
        {
            source = source.Trim();
            
            switch (type)
            {
                case StreamUtils.DataType.INT_8:
                case StreamUtils.DataType.INT_16:
                case StreamUtils.DataType.INT_32:
                case StreamUtils.DataType.UINT_8:
                case StreamUtils.DataType.UINT_16:
                    return int.Parse(source);
                case StreamUtils.DataType.INT_64:
                case StreamUtils.DataType.UINT_32:
                case StreamUtils.DataType.UINT_64:
                    return long.Parse(source);
                case StreamUtils.DataType.FLOAT:
                case StreamUtils.DataType.DOUBLE:
                    return double.Parse(source);
                case StreamUtils.DataType.BOOL:
                    return bool.Parse(source);
                case StreamUtils.DataType.C_STRING:
                    return source;
                case StreamUtils.DataType.BYTES:
                    return FromHex(source);
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}
