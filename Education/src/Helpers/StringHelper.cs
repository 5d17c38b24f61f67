using System;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;

namespace Education.Helpers
{
    public static class StringHelper
    {
        private static readonly Regex UnicodeEscape = new Regex(@"\\u([0-9a-fA-F]{4})");

        /// <summary>
        /// Turns the \uXXXX escapes that the classic web service leaves in its texts into their
        /// characters; null stays null.
        /// </summary>
        public static string UnicodeString(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            return UnicodeEscape.Replace(text,
                m => ((char)int.Parse(m.Groups[1].Value, NumberStyles.HexNumber)).ToString());
        }

        /// <summary>
        /// Cuts the text to at most maxLength characters, ending it with the ellipsis when cut.
        /// </summary>
        public static string ShortenString(string text, int maxLength, string ellipsis)
        {
            if (string.IsNullOrEmpty(text) || text.Length <= maxLength)
                return text;
            return text.Substring(0, Math.Max(0, maxLength - ellipsis.Length)) + ellipsis;
        }

        /// <summary>
        /// Turns plain text into HTML for a web view: special characters escaped, line breaks kept.
        /// </summary>
        public static string ConvertTextToHtml(string text)
        {
            return WebUtility.HtmlEncode(text ?? string.Empty).Replace("\r\n", "<br/>").Replace("\n", "<br/>");
        }
    }
}
