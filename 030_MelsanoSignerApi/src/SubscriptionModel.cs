/*
 * Engine subscription model extended with an Identifier string.
 */
using Melsano.Spa.Api.Subscriptions;

namespace Melsano.Signer.Api
{
    public class SubscriptionModel : EngineSubscriptionModel
    {
        public string Identifier { get; set; }
    }
}
