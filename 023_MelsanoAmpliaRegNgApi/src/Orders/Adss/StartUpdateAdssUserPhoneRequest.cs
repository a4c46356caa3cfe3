/*
 * Request to start an Adss user phone change: session State, the Pin and a new number. All three
 * are required, and the number must also pass the PhoneNumber attribute.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.AmpliaRegNg.Api.Attributes;

namespace Melsano.AmpliaRegNg.Api.Orders.Adss
{
    public class StartUpdateAdssUserPhoneRequest
    {
        [Required]
        public string State { get; set; }
        [Required]
        public string Pin { get; set; }
        [Required]
        [PhoneNumber]
        public string NewPhoneNumber { get; set; }

    }
}
