using System;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Signer.Site.Classes.Notifications
{
    public static class NotificationErrorSanitizer
    {
        public const String Mask = "***";

        // Shorter values are masked too rarely and as substrings of unrelated text more often than they are secrets
        private const Int32 MinimumSecretLength = 4;

        /// <summary>
        /// Replaces every occurrence of <paramref name="secrets"/> in <paramref name="message"/> with <see cref="Mask"/>, so that it can be persisted or displayed without exposing them.
        /// </summary>
        /// <remarks>
        /// Carrier providers such as NFE.IO embed the request URL — and with it an API key passed as a query string — in the text of the exception they throw.
        /// </remarks>
        public static String Sanitize(String message, IEnumerable<String> secrets)
        {
            // A null or empty message is returned unchanged.
            if (String.IsNullOrEmpty(message) || secrets == null)
            {
                return message;
            }

            // Longer secrets go first so that one containing a shorter secret is masked whole.
            // With "abcd1234" and "abcd", masking "abcd" first would leave "***1234". Matching is
            // case-sensitive.
            return secrets.Where(s => !String.IsNullOrEmpty(s) && s.Length >= MinimumSecretLength)
                          .Distinct()
                          .OrderByDescending(s => s.Length)
                          .Aggregate(message, (current, s) => current.Replace(s, Mask, StringComparison.Ordinal));
        }
    }
}
