/*
 * Holds the integration settings and the checks that decide whether the client may use them.
 * Disabled overrides everything else. Otherwise the integration counts as configured only when
 * endpoint, consumer key and consumer secret are all non-empty. PlanPrefix is never checked, so an
 * empty one leaves a double slash in request URLs.
 */
using System;

namespace Melsano.Datavalid.Client
{
    public class DatavalidOptions
    {
        /// <summary>
        /// Disable the Datavalid integration.
        /// </summary>
        public bool Disabled { get; set; } = false;
        
        /// <summary>
        /// Your application's consumer key.
        /// </summary>
        public string ConsumerKey { get; set; }

        /// <summary>
        /// Your application's consumer secret.
        /// </summary>
        public string ConsumerSecret { get; set; }

        /// <summary>
        /// The integration endpoint.
        /// </summary>
        public string Endpoint { get; set; } = "https://gateway.apiserpro.serpro.gov.br";
        
        /// <summary>
        /// The Plan path prefix.
        /// </summary>
        public string PlanPrefix { get; set; } = "datavalid";
    }

    public static class DatavalidOptionsExtensions
    {
        /// <summary>
        /// Endpoint has a non-empty default, so with defaults this depends only on the key and
        /// secret.
        /// </summary>
        public static bool IsConfigured(this DatavalidOptions options)
        {
            return !string.IsNullOrEmpty(options.Endpoint)
                   && !string.IsNullOrEmpty(options.ConsumerKey)
                   && !string.IsNullOrEmpty(options.ConsumerSecret);
        }
        
        /// <summary>
        /// Same rule as CheckEnabled, but returns a bool for callers that should branch rather than
        /// throw.
        /// </summary>
        public static bool IsEnabled(this DatavalidOptions options) => !options.Disabled && IsConfigured(options);

        /// <summary>
        /// Returns the same instance so it can be chained; the client calls it when its lazy
        /// options are first read.
        /// </summary>
        public static DatavalidOptions CheckEnabled(this DatavalidOptions options)
        {
            if (options.Disabled)
            {
                throw new InvalidOperationException("Datavalid integration is disabled");
            }

            if (!options.IsConfigured())
            {
                throw new InvalidOperationException("Datavalid integration is not configured");
            }

            return options;
        }
    }
}
