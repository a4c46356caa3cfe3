/*
 * Client-reported position in which each coordinate is optional; HasAny and HasAll test how many
 * of the three are present.
 */
namespace Melsano.Signer.Api.Signature {
    public class GeolocationModel {
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public double? Accuracy { get; set; }

        public bool HasAny() {
            return this.Latitude.HasValue || this.Longitude.HasValue || this.Accuracy.HasValue;
        }

        /// <summary>
        /// Example: with Latitude and Longitude set but Accuracy null, HasAny returns true and
        /// HasAll returns false.
        /// </summary>
        public bool HasAll() {
            return this.Latitude.HasValue && this.Longitude.HasValue && this.Accuracy.HasValue;
        }
    }
}
