/*
 * Declares the subscription API connection response type, with no properties.
 */
namespace Grant.Id.Api.Subscriptions
{
    public class SubscriptionApiConnectionResponse
    {

    }
}
