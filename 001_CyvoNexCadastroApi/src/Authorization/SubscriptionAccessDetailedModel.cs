/*
 * Adds the full SubscriptionModel to an access model, which meets the engine's detailed-access
 * interface for that subscription type.
 */
using Melsano.Spa.Api.Authorization;

namespace CyvoNex.Cadastro.Api.Authorization
{
    public class SubscriptionAccessDetailedModel : SubscriptionAccessModel, ISubscriptionAccessDetailedModel<SubscriptionModel>
    {
        public SubscriptionModel Subscription { get; set; }
    }
}
