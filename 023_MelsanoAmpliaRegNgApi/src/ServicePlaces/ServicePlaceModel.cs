/*
 * Service place as returned, extending the subscription model with its registration authority
 * info, location, IBGE code, type, hours, note and regulation.
 */
using Melsano.AmpliaRegNg.Api.Authorities.RegistrationAuthorities;
using Melsano.AmpliaRegNg.Api.Subscriptions;

namespace Melsano.AmpliaRegNg.Api.ServicePlaces;

public class ServicePlaceModel : BaseSubscriptionModel
{
	/// <summary>
	/// Starts null despite its non-nullable type until it is filled in.
	/// </summary>
	public RegistrationAuthorityInfoModel RegistrationAuthority { get; set; } = null!;

	public double? Latitude { get; set; }
	public double? Longitude { get; set; }
	public string? IbgeCode { get; set; }
	public ServicePlaceTypes Type { get; set; }
	public ServicePlaceAmbientTypes AmbientType { get; set; }
	public int? StartTimeMinutes { get; set; }
	public int? EndTimeMinutes { get; set; }
	public string? ServiceNote { get; set; }
	public bool AllowApiVisualization { get; set; }
	/// <summary>
	/// Uses the output regulation model, not the validated request type.
	/// </summary>
	public Regulation.ServicePlaceRegulationModel? Regulation { get; set; }
	public bool ConfirmationAlwaysRequired { get; set; }
}
