/*
 * Request carrying the claim code, which data annotations mark as required.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Spa.Api.Invites
{
    public class ClaimAccessRequest
    {
        [Required]
        public string ClaimCode { get; set; }
    }
}
