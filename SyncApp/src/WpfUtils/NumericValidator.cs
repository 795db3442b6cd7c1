/*
 * Offers a string extension that checks text against a compiled pattern of digits, commas and
 * periods.
 */
using System.Text.RegularExpressions;

namespace SyncApp.WpfUtils
{
    public static partial class NumericValidator
    {
        [GeneratedRegex("^[0-9,.]+$")]
        private static partial Regex NumberValidationRegex();

        /// <summary>
        /// "1,5" matches, while an empty string or "1-" does not.
        /// </summary>
        public static bool IsNumber(this string text)
        {
            return NumberValidationRegex().IsMatch(text);
        }
    }
}
