using System;
using System.Text.RegularExpressions;

namespace Melsano.Commons.Sms.Providers
{
    /// <summary>
    /// Extension class to inspect a TwilioOptions instance to extract its information
    /// using the new AccountSid and AuthToken properties while supporting the older
    /// TwilioBasicCredential property.
    /// Exception are thrown if any field cannot be inferred
    /// </summary>
    internal static class TwilioOptionsExtensions
    {
        /// <summary>
        /// An explicit AccountSid wins; otherwise the text before the last ":" of the combined
        /// credential is used.
        /// </summary>
        public static string GetRequiredAccountSid(this TwilioOptions config)
        {
            if (!String.IsNullOrEmpty(config.AccountSid))
            {
                return config.AccountSid;
            }

            // If AccountSid is not set, try to get it from basic credentials
            Match match = Regex.Match(config.TwilioBasicCredential ?? "", @"^(.*):.*$");

            if (match.Success)
            {
                return match.Groups[1].Value;
            }

            // Thrown when both sources are empty or the credential has no colon.
            throw new FormatException($"The {nameof(TwilioOptions.AccountSid)} field is empty");
        }

        /// <summary>
        /// An explicit AuthToken wins; otherwise the text after the last ":" of the combined
        /// credential is used, which may be empty.
        /// </summary>
        public static string GetRequiredAuthToken(this TwilioOptions config)
        {
            if (!String.IsNullOrEmpty(config.AuthToken))
            {
                return config.AuthToken;
            }

            // If AuthToken is not set, try to get it from basic credentials
            Match match = Regex.Match(config.TwilioBasicCredential ?? "", @"^.*:(.*)$");

            if (match.Success)
            {
                return match.Groups[1].Value;
            }

            throw new FormatException($"The {nameof(TwilioOptions.AuthToken)} field is empty");
        }
    }
}
