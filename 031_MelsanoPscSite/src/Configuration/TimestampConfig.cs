/*
 * Lists timestamp servers, with a retry count of three and a retry delay of 1500 milliseconds by
 * default.
 */
using System.Collections.Generic;

namespace Melsano.Psc.Site.Configuration
{
    public class TimestampConfig
    {
        public List<TimestamperConfig> Timestampers { get; set; }
        public int MaxAutoRetryCount { get; set; } = 3;
        public int RetryDelayInMilliseconds { get; set; } = 1500;
    }
}
