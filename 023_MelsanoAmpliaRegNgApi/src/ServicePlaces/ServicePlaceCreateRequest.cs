/*
 * Creation request that adds a registration authority id and place type to the base request.
 */
namespace Melsano.AmpliaRegNg.Api.ServicePlaces;

public class ServicePlaceCreateRequest : ServicePlaceBaseRequest
{
	public Guid RegistrationAuthorityId { get; set; }
	public ServicePlaceTypes Type { get; set; }
}
