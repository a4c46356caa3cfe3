/*
 * Request whose only member, State, must be non-null and non-empty to pass model validation.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders {
    public class CompleteRevocationRequest {
        [Required]
        public string State { get; set; }
    }
}
