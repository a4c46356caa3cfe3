/*
 * Carries the claim code used to claim access; validation requires it.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.BStamper.Api.Invites
{
    public class ClaimAccessRequest
    {
        [Required]
        public string? ClaimCode { get; set; }
    }
}
