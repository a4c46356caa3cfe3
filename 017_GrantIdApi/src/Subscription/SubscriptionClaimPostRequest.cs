/*
 * Declares the subscription claim post request type, which has no properties.
 */
namespace Grant.Id.Api.Subscription
{
    public class SubscriptionClaimPostRequest
    {

    }
}
