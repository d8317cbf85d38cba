/*
 * Pulls values out of page HTML with regular expressions and parses numbers tolerantly. Every
 * pattern runs with the shared options. GetMatchString and GetMatchesStringList reduce each match
 * to one string in the same way and give empty text where nothing matches.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace UtilityLib
{
    /// <summary>
    /// Reads values out of HTML as the browser serializes a page: patterns span lines and ignore case.
    /// </summary>
    public static class StringExtensions
    {
        private const RegexOptions c_options = RegexOptions.Singleline | RegexOptions.IgnoreCase;

        public static Match GetMatch(this string src, string pattern)
        {
            return Regex.Match(src, pattern, c_options);
        }

        public static string GetMatchString(this string src, string pattern)
        {
            return GetValue(src.GetMatch(pattern));
        }

        public static List<string> GetMatchesStringList(this string src, string pattern)
        {
            return Regex.Matches(src, pattern, c_options).Cast<Match>().Select(GetValue).ToList();
        }

        // The pattern's one group, or the whole match where it has none
        private static string GetValue(Match m)
        {
            // Against "xab", the pattern "a(b)" gives "b" and the pattern "ab" gives "ab". Named
            // groups are numbered after unnamed ones, so a pattern with one named group yields
            // that group.
            return m.Success ? m.Groups[m.Groups.Count - 1].Value : string.Empty;
        }

        public static int ToInt(this string src, int defaultValue)
        {
            int value;
            // Uses invariant culture and integer style: " 42 " parses to 42 because surrounding
            // whitespace is allowed, while "4,2" or empty text returns the default.
            return int.TryParse(src, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public static double ToDouble(this string src, double defaultValue)
        {
            double value;
            // Because of invariant culture, "87.50" reads as 87.5 on any machine, while "87,5"
            // falls back to the default.
            return double.TryParse(src, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public static string RemoveAllTags(this string src)
        {
            // The lazy ".*?" stops at the first ">", so "<b>x</b>" becomes "x"; Singleline lets a
            // tag run across line breaks.
            return Regex.Replace(src, "<.*?>", string.Empty, c_options).Trim();
        }

        public static string GetUrl(this string src)
        {
            // The href may be double-quoted, single-quoted or bare, and its value stops at a
            // quote, whitespace or ">". For example, href="?data=m1&amp;s=1" gives "?data=m1&s=1".
            return src.GetMatchString("<a[^>]*?href=[\"']?(?<url>[^\"'\\s>]*)").Replace("&amp;", "&");
        }

        public static bool IsEqual(this string src, string other)
        {
            // Null and empty compare as equal.
            return (src ?? string.Empty) == (other ?? string.Empty);
        }

        public static string ToHtml(this string src)
        {
            // Empty values become a non-breaking space so that table cells still render.
            return string.IsNullOrEmpty(src) ? "&nbsp;" : src;
        }
    }
}
