/*
 * Extracts the text after a keyword on a line of the form "keyword value,". It returns "N/A" when
 * no line matches.
 */
using System.Text.RegularExpressions;

namespace LorneDex.WS800.Common.Utilities
{
    public static class StringUtils
    {
        public static string GetVersion(this string content, string keyword)
        {
            // The keyword is inserted unescaped as a pattern. For example, "Firmware 1.2.3,\r\n"
            // with keyword "Firmware" yields "1.2.3", but a final line with no newline never
            // matches.
            string pattern = ".*" + keyword + @"\s([^,]+),\s?\r?\n";
            MatchCollection matches = Regex.Matches(content, pattern);
            if (matches.Count > 0)
            {
                return matches[0].Groups[1].Value;
            }
            return "N/A";
        }
    }
}
