/*
 * Cabo Verde holder values: NIF, given names and surnames, organization trade name, identification
 * with country code, title, unit, organization, birth country, state and locality. These match the
 * fields of CaboVerdeUpdateHolderParameters, but without its length and pattern limits.
 */
namespace Melsano.AmpliaRegNg.Api.Holders
{
    public class CaboVerdeHolderParameters
    {
        public string Nif { get; set; }
        public string GivenNames { get; set; }
        public string Surnames { get; set; }
        public string OrganizationTradeName { get; set; }
        public string Identification { get; set; }
        public string IdentificationCountryCode { get; set; }
        public string Title { get; set; }
        public string OrganizationUnit { get; set; }
        public string Organization { get; set; }
        public string BirthCountryCode { get; set; }
        public string State { get; set; }
        public string Locality { get; set; }
    }
}
