/*
 * Extends the engine subscription model with a subscription type and summaries of the parent
 * certification and registration authorities.
 */
using Melsano.AmpliaRegNg.Api.Authorities;
using Melsano.Spa.Api.Subscriptions;
using System;

namespace Melsano.AmpliaRegNg.Api.Subscriptions
{
    public class SubscriptionModel : EngineSubscriptionModel
    {
        public SubscriptionTypes Type { get; set; }

        public AuthoritySummary ParentCertificationAuthority { get; set; }

        public AuthoritySummary ParentRegistrationAuthority { get; set; }
    }
}
