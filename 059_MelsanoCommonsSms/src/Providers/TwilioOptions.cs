using System;

namespace Melsano.Commons.Sms.Providers
{
    /// <summary>
    /// MessagingServiceSid, when set, takes precedence over MessageFrom.
    /// </summary>
    public class TwilioOptions
    {
        public string MessageFrom { get; set; }

        public string MessagingServiceSid { get; set; }

        public string AccountSid { get; set; }

        public string AuthToken { get; set; }

        /// <summary>
        /// Made public to allow options configuration via IOptions
        /// Use AccountSid and AuthToken instead
        /// </summary>
        [Obsolete("Use AccountSid and AuthToken instead")]
        public string TwilioBasicCredential { get; set; }
    }
}
