/*
 * Request to switch the Adss user of the issuing session in State. Both fields are required, and
 * NewEmailAddress must also pass the Email attribute.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.AmpliaRegNg.Api.Attributes;

namespace Melsano.AmpliaRegNg.Api.Orders.Adss
{
    public class ChangeIssuingSessionAdssUserRequest
    {
        [Required]
        public string State { get; set; }
        [Required]
        [Email]
        public string NewEmailAddress { get; set; }
    }
}
