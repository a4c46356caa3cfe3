/*
 * Deleting an agent certificate needs a description; Required rejects empty text and MaxLength
 * caps it at 500 characters.
 */
using DataAnnotations = System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
    public class RegistrationAgentDeleteCertificateRequest
    {
        [DataAnnotations.MaxLength(500)]
        [DataAnnotations.Required]
        public string Description { get; set; }
    }
}
