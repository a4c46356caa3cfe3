/*
 * Twilio credentials and sender settings. The extensions return the account SID and auth token
 * from their own fields first. If a field is empty, they fall back to splitting the older
 * TwilioBasicCredential "sid:token" string at its last colon. They throw FormatException when
 * neither source gives a value.
 */
using System;
using System.Text.RegularExpressions;

namespace Melsano.Commons.SmsSender.Twilio
{
    public class TwilioOptions
    {
        public string MessageFrom { get; set; }
        public string MessagingServiceSid { get; set; }
        public string AccountSid { get; set; }
        public string AuthToken { get; set; }

        [Obsolete("Use AccountSid and AuthToken instead")]
        public string TwilioBasicCredential { get; set; }
    }

    internal static class TwilioOptionsExtensions
    {
        public static string GetRequiredAccountSid(this TwilioOptions config)
        {
            if (!string.IsNullOrEmpty(config.AccountSid))
                return config.AccountSid;

            // The group is greedy, so the SID is everything before the last colon: "a:b:c" yields
            // "a:b". A string without a colon fails to match and reaches the throw.
            var match = Regex.Match(config.TwilioBasicCredential ?? "", @"^(.*):.*$");
            if (match.Success)
                return match.Groups[1].Value;

            throw new FormatException("The AccountSid field is empty");
        }

        public static string GetRequiredAuthToken(this TwilioOptions config)
        {
            if (!string.IsNullOrEmpty(config.AuthToken))
                return config.AuthToken;

            // The token is whatever follows the last colon, possibly empty: "sid:" yields ""
            // without throwing.
            var match = Regex.Match(config.TwilioBasicCredential ?? "", @"^.*:(.*)$");
            if (match.Success)
                return match.Groups[1].Value;

            throw new FormatException("The AuthToken field is empty");
        }
    }
}
