/*
 * Subscription summary extended with an optional service place type and optional start and end
 * minutes.
 */
using Melsano.AmpliaRegNg.Api.Subscriptions;

namespace Melsano.AmpliaRegNg.Api.ServicePlaces;

public class ServicePlaceSummary : SubscriptionSummary
{
	public ServicePlaceTypes? Type { get; set; }
	public int? StartTimeMinutes { get; set; }
	public int? EndTimeMinutes { get; set; }
}
