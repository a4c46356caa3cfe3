/*
 * Legal representative request: PersonRequest fields plus four required strings. Required on a
 * string rejects null, empty and whitespace-only values, so "  " fails.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.AmpliaRegNg.Api.People;

namespace Melsano.AmpliaRegNg.Api.LegalRepresentant
{
    public class LegalRepresentantRequest : PersonRequest
    {
        [Required] public string Responsability { get; set; }
        [Required] public string Identification { get; set; }
        [Required] public string IdentificationExpediter { get; set; }
        [Required] public string IdentificationFederativeUnit { get; set; }
    }
}
