using System.Collections.Generic;

namespace Melsano.TelreTo.Site.Configuration {
    /// <summary>
    /// Retry settings for timestamp requests plus the list of configured timestamp providers.
    /// </summary>
    public class TimestampConfig {
        /// <summary>
        /// Specifies how many times should the OpenTimestamps module retry from errors.
        /// </summary>
        /// <remarks>
        /// Use zero to disable
        /// </remarks>
        public int MaxAutoRetryCount { get; set; } = 3;

        /// <summary>
        /// The delay in milliseconds that the OpenTimestamps module waits when trying to resubmit requests.
        /// </summary>
        public int RetryDelayInMilliseconds { get; set; } = 1500;

        /// <summary>
        /// Defaults to on, so the test timestamper stays available unless configuration turns it
        /// off.
        /// </summary>
        public bool MelsanoTestTimestamperEnabled { get; set; } = true;

        /// <summary>
        /// Null when no providers are configured.
        /// </summary>
        public List<TimestamperConfig>? Timestampers { get; set; }
    }
}
