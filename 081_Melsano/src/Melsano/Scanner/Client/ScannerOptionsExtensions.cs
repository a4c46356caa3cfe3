/*
 * Checks and parses ScannerOptions: the timeout string is read as a TimeSpan, and the options are
 * counted as enabled only when they are not disabled and are configured.
 */
using System;

namespace Melsano.Scanner.Client
{
    public static class ScannerOptionsExtensions
    {
        internal static TimeSpan? GetTimeoutTimeSpan(this ScannerOptions options)
        {
            // An empty timeout gives null. Otherwise TimeSpan.Parse is used, so "00:01:30" gives
            // 90 seconds and a malformed string throws FormatException.
            return string.IsNullOrEmpty(options.Timeout) ? null : TimeSpan.Parse(options.Timeout);
        }
        
        /// <summary>
        /// Setting either Endpoint or ApiKey alone is enough to count as configured.
        /// </summary>
        internal static bool IsConfigured(this ScannerOptions options) =>
            !string.IsNullOrEmpty(options.Endpoint) || !string.IsNullOrEmpty(options.ApiKey);

        /// <summary>
        /// The Disabled check runs first, so options that are both disabled and unconfigured report
        /// "disabled".
        /// </summary>
        internal static ScannerOptions CheckEnabled(this ScannerOptions options)
        {
            if (options.Disabled)
            {
                throw new InvalidOperationException("Scanner service integration is disabled");
            }

            if (!options.IsConfigured())
            {
                throw new InvalidOperationException("Scanner service integration is not configured");
            }

            return options;
        }

        public static bool IsEnabled(this ScannerOptions options) =>
            !options.Disabled && options.IsConfigured();
    }
}
