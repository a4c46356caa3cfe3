using System.Linq;

namespace Melsano.Common
{
    public static class StringUtil
    {
        /// <summary>
        /// Removes Unicode punctuation characters (".", "-", "/" ...); whitespace and symbols such as '+' are kept.
        /// </summary>
        public static string RemovePunctuation(string s)
        {
            return new string(s.Where(c => !char.IsPunctuation(c)).ToArray());
        }
    }
}
