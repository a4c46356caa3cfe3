/*
 * Extends the engine subscription model with a SubscriptionType, which the office and company
 * models inherit.
 */
using Melsano.Spa.Api.Subscriptions;

namespace CyvoNex.Cadastro.Api
{
    public class SubscriptionModel : EngineSubscriptionModel
    {
        public SubscriptionType Tipo { get; set; }
    }
}
