/*
 * Models an API client as an agent entity. Its optional subscription is kept as a nullable foreign
 * key with a specifier view over it, alongside a deletion flag and a grant app id.
 */
using Melsano.TelreTo.Api;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Entities;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.TelreTo.Site.Entities
{
    /// <summary>
    /// An API client of a subscription (or of the instance, without one).
    /// </summary>
    public class Application : Agent, IApplication<Subscription, SubscriptionAccess, EntityTypes, Roles, RootRoles>
    {
        public override AgentTypes Type => AgentTypes.Application;

        public override EntityTypes EntityType => EntityTypes.Application;

        public Guid? SubscriptionId { get; set; }

        public Subscription Subscription { get; set; }

        /// <summary>
        /// Not mapped: it reads and writes the SubscriptionId column, so setting it changes the
        /// stored foreign key.
        /// </summary>
        [NotMapped]
        public SubscriptionSpecifier SubscriptionSpecifier
        {
            get => SubscriptionSpecifier.FromDbSubscriptionId(SubscriptionId);
            set => SubscriptionId = value.DbSubscriptionId;
        }

        public bool IsDeleted { get; set; }

        [MaxLength(36)]
        public string GrantAppId { get; set; }
    }
}
