/*
 * Pre-validation status query, identified by the required session State.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class PreValidationStatusRequest
    {
        [Required]
        public string State { get; set; }
    }
}
