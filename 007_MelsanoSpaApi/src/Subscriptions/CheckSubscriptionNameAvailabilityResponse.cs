/*
 * Answers a name check with a single Available flag.
 */
namespace Melsano.Spa.Api.Subscriptions
{
    public class CheckSubscriptionNameAvailabilityResponse
    {
        public bool Available { get; set; }
    }
}
