using System.ComponentModel.DataAnnotations;
using Melsano.AmpliaRegNg.Api.Subscriptions;

namespace Melsano.AmpliaRegNg.Api.ServicePlaces;

public class ServicePlaceBaseRequest : SubscriptionRequest
{
	public double? Latitude { get; set; }
	public double? Longitude { get; set; }
	public ServicePlaceAmbientTypes AmbientType { get; set; }
	/// <summary>
	/// Both times are whole minutes; no range or start-before-end check is declared here.
	/// </summary>
	public int? StartTimeMinutes { get; set; }
	public int? EndTimeMinutes { get; set; }

	/// <summary>
	/// Write here instructions to the operator in this field. This message will be shown each time a call is received from this service place.
	/// </summary>
	/// <example>
	/// Be sure to analysis the documents closely.
	/// </example>
	[MaxLength(300)]
	public string? ServiceNote { get; set; }
	public bool AllowApiVisualization { get; set; }
	/// <summary>
	/// Optional; when present its fields carry their own length limits.
	/// </summary>
	public Regulation.ServicePlaceRegulationRequest? Regulation { get; set; }
	public bool ConfirmationAlwaysRequired { get; set; }
}
