/*
 * Capture location: double latitude and longitude, a device string and an offset-aware capture
 * date.
 */
using System;

namespace Melsano.AmpliaRegNg.Api.NorletraPSBio
{
    public class GeolocationData
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public string Device { get; set; }

        public DateTimeOffset CaptureDate { get; set; }
    }
}
