/*
 * Request to validate a new Adss phone number for a session; unlike the start request, it has no
 * PhoneNumber check.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders.Adss
{
    public class ValidateAdssUserPhoneRequest
    {
        [Required]
        public string State { get; set; }
        [Required]
        public string NewPhoneNumber { get; set; }
    }
}
