/*
 * Carries one Reason string checked by data-annotation validation.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class UnflagAsSuspectRequest
    {
        /// <summary>
        /// Required also rejects empty or whitespace-only text by default.
        /// </summary>
        [Required]
        [MaxLength(500)]
        public string Reason { get; set; }
    }
}
