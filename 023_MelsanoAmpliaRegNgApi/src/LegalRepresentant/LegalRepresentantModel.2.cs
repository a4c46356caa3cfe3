/*
 * Legal representative view: PersonModel fields plus a responsability text and an identification
 * document with its expediter and federative unit.
 */
using Melsano.AmpliaRegNg.Api.People;

namespace Melsano.AmpliaRegNg.Api.LegalRepresentant
{
    public class LegalRepresentantModel : PersonModel
    {
        public string Responsability { get; set; }
        public string Identification { get; set; }
        public string IdentificationExpediter { get; set; }
        public string IdentificationFederativeUnit { get; set; }
    }
}
