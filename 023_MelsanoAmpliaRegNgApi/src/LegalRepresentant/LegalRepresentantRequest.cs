/*
 * Person request for a legal representant that adds four [Required] strings. Standard Required
 * rejects null, empty and whitespace-only strings, so all four must carry text.
 */
using Melsano.AmpliaRegNg.Api.People;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.LegalRepresentant
{
    
    public class LegalRepresentantRequest: PersonRequest
    {
        [Required]
        public string Responsability { get; set; }

        [Required]
        public string Identification { get; set; }

        [Required]
        public string IdentificationExpediter { get; set; }

        [Required]
        public string IdentificationFederativeUnit { get; set; }
    }
}
