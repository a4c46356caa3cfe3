/*
 * Declares the subscription claim put request type, which has no properties.
 */
namespace Grant.Id.Api.Subscription
{
    public class SubscriptionClaimPutRequest
    {

    }
}
