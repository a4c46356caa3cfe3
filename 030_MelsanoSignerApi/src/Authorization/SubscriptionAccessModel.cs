/*
 * Closes the engine subscription access model over Roles and adds an AgentId.
 */
using System;
using Melsano.Spa.Api.Authorization;

namespace Melsano.Signer.Api.Authorization
{
    public class SubscriptionAccessModel : EngineSubscriptionAccessModel<Roles>
    {
        public Guid AgentId { get; set; }
    }
}
