/*
 * Request to unflag an automatic Saf suspect, requiring a reason of at most 500 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class UnflagAutomaticSafSuspectRequest
    {
        [Required]
        [MaxLength(500)]
        public string Reason { get; set; }
    }
}
