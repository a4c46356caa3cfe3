/*
 * Request requiring a description of up to 500 characters and a reason that passes
 * RequiredNonDefault. An optional ReasonDesc is capped at 50 characters.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders {
    public class OrderDeclinationRequest {
        [Required]
        [MaxLength(500)]
        public string Description { get; set; }
        [RequiredNonDefault]
        public OrderDeclineReasons Reason { get; set; }
        [MaxLength(50)]
        public string ReasonDesc { get; set; }
    }
}
