/*
 * Geolocation settings with a Disabled flag, a low-accuracy retry flag that is on by default, and
 * two durations with seconds views. MaximumAge defaults to 60 seconds and Timeout to 20, and
 * setting TimeoutSeconds to 7.5 stores 7.5 seconds.
 */
using System;

namespace Melsano.AmpliaRegNg.Site.Configuration
{
    public class GeolocationConfig
    {
        public bool Disabled { get; set; }
        public TimeSpan MaximumAge { get; set; } = TimeSpan.FromSeconds(60);
        public double MaximumAgeSeconds
        {
            get => MaximumAge.TotalSeconds;
            set => MaximumAge = TimeSpan.FromSeconds(value);
        }
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(20);
        public double TimeoutSeconds
        {
            get => Timeout.TotalSeconds;
            set => Timeout = TimeSpan.FromSeconds(value);
        }
        public bool EnableLowAccuracyRetry { get; set; } = true;
    }
}
