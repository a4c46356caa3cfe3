/*
 * Declares no members, so its instances carry no subscription-specific fields.
 */
namespace CyvoNex.Cadastro.Api.Subscriptions
{
    public class SubscriptionData
    {
    }
}
