/*
 * Deleting an agent's enrollment needs a non-empty description of no more than 500 characters.
 */
using DataAnnotations = System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
    public class RegistrationAgentDeleteEnrollmentRequest
    {
        [DataAnnotations.MaxLength(500)]
        [DataAnnotations.Required]
        public string Description { get; set; }
    }
}
