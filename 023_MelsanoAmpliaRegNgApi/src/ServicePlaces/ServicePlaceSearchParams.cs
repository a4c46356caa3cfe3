/*
 * Service place filter that adds authority, regulation number and type criteria to the inherited
 * subscription and paging filters.
 */
using Melsano.AmpliaRegNg.Api.Subscriptions;

namespace Melsano.AmpliaRegNg.Api.ServicePlaces;

public class ServicePlaceSearchParams : SubscriptionSearchParams
{
	/// <summary>
	/// The only non-nullable filter declared here.
	/// </summary>
	public Guid CertificationAuthorityId { get; set; }
	public Guid? RegistrationAuthorityId { get; set; }
	public string? RegistrationAuthorityCnpj { get; set; }
	public string? RegulationProcessNumber { get; set; }
	public string? RegulationOfficeNumber { get; set; }
	public ServicePlaceTypes? Type { get; set; }
}
