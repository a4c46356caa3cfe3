using System;
using System.Globalization;

namespace Melsano.Amplia.Client
{
    /// <summary>
    /// Settings for the Amplia client. All values are strings or nullable, so an empty
    /// configuration binds without error.
    /// </summary>
    public class AmpliaOptions
    {
        /// <summary>
        /// Base endpoint URL
        /// </summary>
        public string Endpoint { get; set; }

        /// <summary>
        /// API key
        /// </summary>
        public string ApiKey { get; set; }

        /// <summary>
        /// HTTP request timeout
        /// </summary>
        public string Timeout { get; set; }

        /// <summary>
        /// Communication culture such as English ("en-US") or Portuguese ("pt-PT")
        /// </summary>
        public string Culture { get; set; }

        /// <summary>
        /// Default subscription id that will be used in all methods of the client
        /// unless another subscription is specified in the method call.
        /// If null, the default subscription that has been set in ALM will be used. 
        /// </summary>
        public Guid? DefaultSubscriptionId { get; set; }

        /// <summary>
        /// If true, the integration with Amplia will not work.
        /// Normally explicitly set in the unit test environment
        /// </summary>
        public bool Disabled { get; set; }
    }

    public static class AmpliaOptionsExtensions
    {
        /// <summary>
        /// Empty or null means no timeout override. Otherwise the value must parse as a TimeSpan,
        /// or this throws FormatException; for example "00:01:30" gives 90 seconds.
        /// </summary>
        internal static TimeSpan? GetTimeoutTimeSpan(this AmpliaOptions options)
        {
            return string.IsNullOrEmpty(options.Timeout) ? null : TimeSpan.Parse(options.Timeout);
        }

        /// <summary>
        /// The integration counts as configured when either Endpoint or ApiKey is non-empty; both
        /// are not required.
        /// </summary>
        internal static bool IsConfigured(this AmpliaOptions options)
        {
            return !string.IsNullOrEmpty(options.Endpoint) || !string.IsNullOrEmpty(options.ApiKey);
        }

        /// <summary>
        /// Returns the same options so callers can chain. The Disabled check comes first, so a
        /// disabled but unconfigured instance reports "disabled".
        /// </summary>
        internal static AmpliaOptions CheckEnabled(this AmpliaOptions options)
        {
            if (options.Disabled)
            {
                throw new InvalidOperationException("Amplia integration is disabled");
            }
            if (!options.IsConfigured())
            {
                throw new InvalidOperationException("Amplia integration is not configured");
            }
            return options;
        }

        /// <summary>
        /// Null or empty gives null. An unknown culture name makes the CultureInfo constructor
        /// throw CultureNotFoundException.
        /// </summary>
        internal static CultureInfo GetCultureInfo(this AmpliaOptions options)
        {
            return string.IsNullOrEmpty(options.Culture) ? null : new CultureInfo(options.Culture);
        }

        /// <summary>
        /// Non-throwing form of CheckEnabled with the same rule: not disabled and configured.
        /// </summary>
        public static bool IsEnabled(this AmpliaOptions options)
        {
            return !options.Disabled && options.IsConfigured();
        }

    }
}
