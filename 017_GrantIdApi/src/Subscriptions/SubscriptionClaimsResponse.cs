/*
 * Declares the subscription claims response type, which has no properties.
 */
namespace Grant.Id.Api.Subscriptions
{
    public class SubscriptionClaimsResponse
    {

    }
}
