using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Melsano.Psc.Site.Classes
{
    public static class StringExtensions
    {
        /// <summary>
        /// Formats a string by passing an anonymous object.
        /// </summary>
        /// <example>"{FirstName}-{LastName}.pdf".NameFormat(new { FirstName, LastName });</example>
        /// <param name="str"></param>
        /// <param name="properties"></param>
        /// <returns></returns>
        public static string NameFormat(this string str, object properties)
        {
            // Null or empty input is returned as is, because Regex.Replace inside FormatWith
            // throws on null.
            if (string.IsNullOrEmpty(str))
                return str;

            return str.FormatWith(null, properties);
        }

        /// <summary>
        /// The pattern matches every non-digit, so replacing matches with empty text keeps only
        /// digits, e.g. "(11) 98765-4321" becomes "11987654321". \d also matches non-ASCII Unicode
        /// decimal digits.
        /// </summary>
        private static readonly Regex digitsOnly = new(@"[^\d]");

        /// <summary>
        /// Removes all non-digit characters from string.
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public static string RemoveNonDigits(this string str)
        {
            if (string.IsNullOrEmpty(str))
                return str;

            return digitsOnly.Replace(str, string.Empty);
        }

        /// <summary>
        /// ASCII only, so accented letters such as "é" are removed too.
        /// </summary>
        private static readonly Regex alphanumericsOnly = new("[^A-Za-z0-9]");

        /// <summary>
        /// Removes all non-alphanumeric characters from string.
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public static string RemoveNonAlphanumerics(this string str)
        {
            if (string.IsNullOrEmpty(str))
                return str;

            return alphanumericsOnly.Replace(str, string.Empty);
        }

        /// <summary>
        /// Capitalizes the first letter of the received string.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string FirstLetterUppercase(this string str)
        {
            if (string.IsNullOrEmpty(str))
                return str;

            // Only the first character changes, using the current culture; the rest keeps its
            // case.
            return char.ToUpper(str[0]) + str.Substring(1);
        }

        public static List<string> GetTemplateVariables(this string template)
        {
            // Captures the text inside each innermost brace pair: "{a}-{b}" gives ["a", "b"], and
            // "{{a}}" gives ["a"]. Empty braces never match. A null template throws.
            var regex = new Regex(@"{([^}{]+?)}", RegexOptions.Compiled);
            var matches = regex.Matches(template);
            return matches.Select(m => m.Groups[1].Value).ToList();
        }

        /// <summary>
        /// Remove the file extension from a string.
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public static string RemoveFileExtension(this string str)
        {
            if (string.IsNullOrEmpty(str))
                return str;

            // Only the last period counts: "a.tar.gz" gives "a.tar", and ".env" gives an empty
            // string.
            int lastPeriod = str.LastIndexOf('.');
            if (lastPeriod < 0)
                return str;

            return str[..lastPeriod];
        }

        /// <summary>
        /// Removes characters from the end of the string after <paramref name="maxLength"/>.
        /// </summary>
        /// <param name="value">The string to truncate.</param>
        /// <param name="maxLength">Maximum length of the resulting <paramref name="value"/>.</param>
        public static string Truncate(this string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            // When the value is longer, maxLength must be zero or more, or Substring throws.
            if (value.Length > maxLength)
                return value.Substring(0, maxLength);
            return value;
        }

        public static string ToHexString(this byte[] bytes)
        {
            var sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
                sb.AppendFormat("{0:x2}", b);
            return sb.ToString();
        }

        public static string ObfuscateString(this string str, int keepAtStart, int keepAtEnd)
        {
            // keepAtStart + keepAtEnd must not exceed the length, or Substring throws. Example:
            // "+5511987654321" (14 chars) with 5 and 4 gives "+5511*****4321".
            string startOfString = str.Substring(0, keepAtStart);
            string endOfString = str.Substring(str.Length - keepAtEnd, keepAtEnd);
            string middleOfString = new string('*', str.Length - (keepAtStart + keepAtEnd));

            return startOfString + middleOfString + endOfString;
        }

        public static string ObfuscatePhoneNumber(this string str)
        {
            // "+595" does not match "^\+55" because its third character is 9, so the order of
            // these checks does not matter. A null input throws.
            if (Regex.IsMatch(str, "^\\+55")) // Check if is a Brazilian number
                return str.ObfuscateString(5, 4);

            if (Regex.IsMatch(str, "^\\+595")) // Check if is a Paraguay number
                return str.ObfuscateString(4, 3);

            return str.ObfuscateString(5, 2); // Uruguay number is the default
        }
    }
}
