/*
 * Enrollment input: a required alias, a required CSR string, and optional longitude, latitude and
 * accuracy.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Devices
{
    public class DeviceEnrollRequest
    {
        /// <summary>
        /// The pattern accepts any text without an apostrophe, so "Desk 1" passes and "Ana's phone"
        /// fails. An empty alias is caught by Required, not by the pattern.
        /// </summary>
        [Required]
        [MaxLength(100)]
        [RegularExpression("^[^']*$")]
        public string Alias { get; set; }
        [Required]
        public string Csr { get; set; }
        public double? Longitude { get;  set; }
        public double? Latitude { get;  set; }
        public double? Accuracy { get;  set; }
    }
}
