/*
 * Request requiring a non-empty Description of at most 500 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders {
    public class DeclineVideoIdentificationRequest {
        [Required]
        [MaxLength(500)]
        public string Description { get; set; }
    }
}
