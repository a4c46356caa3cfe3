/*
 * Phone validation carries the state and new number. Both are required, but unlike the start
 * request, no PhoneNumber attribute checks the number.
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
