using System;
using System.Collections.Generic;

namespace Melsano.Pki.BrazilTrustServices
{
    /// <summary>
    /// Options used by the <see cref="TrustServicesManager"/>
    /// </summary>
    public class TrustServicesOptions
    {
        /// <summary>
        /// Gets or sets the list of services with their configs.
        /// </summary>
        public List<TrustServiceConfig> Services { get; set; } = new List<TrustServiceConfig>();

        /// <summary>
        /// Gets or sets the maximum time allowed to perform discovery (default is 10 seconds).
        /// </summary>
        public TimeSpan DiscoveryTimeout { get; set; } = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Gets or sets the maximum time allowed to perform discovery in seconds (default is 10 seconds).
        /// </summary>
        public int DiscoveryTimeoutSeconds
        {
            // The cast truncates, so 2.9 seconds reads back as 2.
            get { return (int)DiscoveryTimeout.TotalSeconds; }
            // Both properties share one backing value, so whichever is set last wins.
            set { DiscoveryTimeout = TimeSpan.FromSeconds(value); }
        }

        /// <summary>
        /// Gets or sets whether to include sensitive data in log entries (default is false).
        /// </summary>
        public bool SensitiveDataLoggingEnabled { get; set; }

        /// <summary>
        /// Gets or sets the certificate discovery cache expiration in seconds.
        /// To prevent caching, set it to zero.
        /// </summary>
        public int CertificateDiscoveryCacheExpirationSeconds { get; set; }
    }
}
