/*
 * Latitude and longitude carry a non-default requirement. Required on the non-nullable Accuracy
 * double can never fail, since the value is never null.
 */
using Melsano.DataAnnotations;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    public class GeolocationModel
    {
        [RequiredNonDefault]
        public double Latitude { get; set; }

        [RequiredNonDefault]
        public double Longitude { get; set; }

        [Required]
        public double Accuracy { get; set; }
    }
}
