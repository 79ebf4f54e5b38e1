/*
 * String helpers: a substring that clamps its range, accent removal, and whitespace removal.
 */
using System.Globalization;
using System.Linq;
using System.Text;

namespace CyriLia.Framework.Extensions
{
    public static class StringExtension {

        public static string SafeSubString(this string s, int start, int lenght)
        {
            // A start outside the string returns the whole string, not an empty one. Each of these
            // methods except RemoveDiacritics needs a non-null string.
            if (start < 0 || start >= s.Length)
            {
                return s;
            }
            if (lenght + start > s.Length)
            {
                // The length is clipped to the remaining characters: "abcdef" with start 4 and
                // length 5 gives length 2, so "ef".
                lenght = s.Length - start;
            }

            return s.Substring(start, lenght);

        }

        public static string RemoveDiacritics(this string s)
        {
            if (s == null)
            {
                return string.Empty;
            }

            // FormD splits "é" into 'e' plus a combining mark. Dropping the NonSpacingMark
            // characters leaves "e", and the result stays decomposed.
            var normalized = s.Normalize(NormalizationForm.FormD);

            var builder = new StringBuilder();

            for (var index = 0; index < normalized.Length; index++)
            {
                var character = normalized[index];
                if (CharUnicodeInfo.GetUnicodeCategory(character) != UnicodeCategory.NonSpacingMark)
                {
                    builder.Append(character);
                }
            }

            return builder.ToString();
        }

        public static string RemoveWhitespaces(this string input)
        {
            // Drops every char.IsWhiteSpace character, including tabs and line breaks, not only
            // spaces.
            return new string(input.ToCharArray().Where(c => !char.IsWhiteSpace(c)).ToArray());
        }
    }
}
