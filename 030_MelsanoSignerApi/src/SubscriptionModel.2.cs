/*
 * Adds a string Identifier to the shared engine subscription model.
 */
using Melsano.Signer.Api.Attributes;
using Melsano.Spa.Api;
using Melsano.Spa.Api.Subscriptions;

namespace Melsano.Signer.Api
{
    public class SubscriptionModel : EngineSubscriptionModel
    {
        public string Identifier { get; set; }
    }

}
