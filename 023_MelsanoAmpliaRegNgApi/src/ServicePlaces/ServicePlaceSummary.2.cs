/*
 * Subscription summary plus the service place type and optional start and end times, given in
 * minutes.
 */
namespace Melsano.AmpliaRegNg.Api.ServicePlaces
{
    public class ServicePlaceSummary : Subscriptions.SubscriptionSummary
    {
        public ServicePlaceTypes? Type { get; set; }

        public int? StartTimeMinutes { get; set; }

        public int? EndTimeMinutes { get; set; }
    }

}
