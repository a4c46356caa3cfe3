/*
 * Search row that adds the registration authority's name and CNPJ to the service place summary.
 */
namespace Melsano.AmpliaRegNg.Api.ServicePlaces;

public class ServicePlacePaginatedSearchModel : ServicePlaceSummary
{
	public string RegistrationAuthorityName { get; set; } = null!;
	public string RegistrationAuthorityCnpj { get; set; } = null!;
}
