/*
 * Approving an agent's enrollment needs a non-empty description of at most 500 characters.
 */
using DataAnnotations = System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
    public class RegistrationAgentApproveEnrollmentRequest
    {
        [DataAnnotations.MaxLength(500)]
        [DataAnnotations.Required]
        public string Description { get; set; }
    }
}
