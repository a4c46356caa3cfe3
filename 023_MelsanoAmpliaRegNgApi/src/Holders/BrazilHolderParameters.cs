/*
 * Brazil holder values as returned: CPF, name, an identification document with a nullable type,
 * expediter and federative unit, the NIS, CEI and CAEPF numbers, and organization name and
 * identifier. BrazilUpdateHolderParameters has no Cpf, Name or organization fields.
 */
namespace Melsano.AmpliaRegNg.Api.Holders
{
    public class BrazilHolderParameters
    {
        public string Cpf { get; set; }
        public string Identification { get; set; }
        public BrazilIdentificationTypes? IdentificationType { get; set; }
        public string Name { get; set; }
        public string IdentificationExpediter { get; set; }
        public string IdentificationFederativeUnit { get; set; }
        public string Nis { get; set; }
        public string Cei { get; set; }
        public string Caepf { get; set; }

        public string OrganizationName { get; set; }

        public string OrganizationIdentifier { get; set; }
    }
}
