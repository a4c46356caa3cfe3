/*
 * Per-subscription role grants, generic over the role type. The detailed variant embeds the full
 * SubscriptionModel where the plain one holds only SubscriptionId. Both keep ParentRoles as plain
 * strings whatever TRoles is.
 */
using System;
using System.Collections.Generic;

namespace Melsano.AmpliaReg.Api.Authorization
{
    public class SubscriptionAccessModel<TRoles>
    {
        public Guid SubscriptionId { get; set; }

        /// <summary>
        /// Roles que esta subscrição possui
        /// </summary>
        public IEnumerable<TRoles> Roles { get; set; }

        public IEnumerable<string> ParentRoles { get; set; }
    }

    public class SubscriptionAccessDetailedModel<TRoles>
    { 
        public Subscriptions.SubscriptionModel Subscription { get; set; }

        /// <summary>
        /// Roles que esta subscrição possui
        /// </summary>
        public IEnumerable<TRoles> Roles { get; set; }

        public IEnumerable<string> ParentRoles { get; set; }
    }

    /// <summary>
    /// These empty subclasses fix TRoles to Roles, so the model can be used without naming a type
    /// argument.
    /// </summary>
    public class SubscriptionAccessModel : SubscriptionAccessModel<Roles>
    {
    }

    public class SubscriptionAccessDetailedModel : SubscriptionAccessDetailedModel<Roles>
    {
    }
}
