/*
 * Carries the required ClaimCode used to claim access.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaReg.Api.Invites
{
    public class ClaimAccessRequest
    {
        [Required]
        public string ClaimCode { get; set; }
    }
}
