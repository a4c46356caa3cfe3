/*
 * Tests a file name against the pattern's regular expression, case-insensitively unless
 * CaseSensitive is set, and optionally against the name with its last extension removed.
 */
using System.Text.RegularExpressions;

namespace Melsano.TelreTo.Api.Documents
{
    public static class AcceptableFileNamePatternExtensions
    {

        public static bool Matches(this AcceptableFileNamePattern pattern, string fileName)
        {
            var r = new Regex(pattern.Pattern, pattern.CaseSensitive ? 0 : RegexOptions.IgnoreCase);
            string name = pattern.MatchNameOnly ? getFileNameOnly(fileName) : fileName;
            return r.IsMatch(name);
        }


        private static string getFileNameOnly(string fileName)
        {
            // The greedy capture stops at the last dot, so "report.v2.pdf" becomes "report.v2"; a
            // name with no dot, or ending in one, does not match and is returned unchanged.
            var m = Regex.Match(fileName, @"^(.*)\..+$");
            if (!m.Success)
            {
                return fileName;
            }
            return m.Groups[1].Value;
        }
    }
}
