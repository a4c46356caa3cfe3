/*
 * A search row: the service place summary plus its registration authority's name and CNPJ.
 */
namespace Melsano.AmpliaRegNg.Api.ServicePlaces
{
    public class ServicePlacePaginatedSearchModel : ServicePlaceSummary
    {
        public string RegistrationAuthorityName { get; set; }

        public string RegistrationAuthorityCnpj { get; set; }
    }
}
