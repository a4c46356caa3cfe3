/*
 * Liveness photo submission for pre-validation, identified only by the required session State.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class PublicSubmitPreValidationLivenessPhotoRequest
    {
        [Required]
        public string State { get; set; }
    }
}
