/*
 * Person model extended with four plain strings: a responsibility text, an identification, its
 * expediter and its federative unit, none of them validated.
 */
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Api.People;
using Melsano.Spa.Api;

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
