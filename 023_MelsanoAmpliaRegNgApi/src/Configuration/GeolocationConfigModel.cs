/*
 * Client geolocation settings: a disable switch, a low-accuracy retry switch, and maximum age and
 * timeout in milliseconds as doubles.
 */
namespace Melsano.AmpliaRegNg.Api.Configuration
{
    public class GeolocationConfigModel
    {
        public bool Disabled { get; set; }

        public bool EnableLowAccuracyRetry { get; set; }

        public double MaximumAgeMs { get; set; }

        public double TimeoutMs { get; set; }
    }
}
