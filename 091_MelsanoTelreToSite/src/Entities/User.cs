/*
 * Defines the stored user entity, an Agent whose email setter keeps a normalized copy in step and
 * whose unmapped members carry inherited subscription and parent data.
 */
using Melsano.TelreTo.Api;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Entities;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.TelreTo.Site.Entities
{
    /// <summary>
    /// A person signed in through the identity provider (columns as the Postgres model snapshot has them).
    /// </summary>
    public class User : Agent, IUser<Subscription, SubscriptionAccess, EntityTypes, Roles, RootRoles>
    {
        private string emailAddress;

        public override AgentTypes Type => AgentTypes.User;

        public override EntityTypes EntityType => EntityTypes.User;

        [Required, MaxLength(200)]
        public string Subject { get; set; }

        [MaxLength(200)]
        public string EmailAddress
        {
            get => emailAddress;
            set
            {
                emailAddress = value;
                // The ?. leaves NormalizedEmailAddress null when the address is null; its setter
                // is private, so outside code changes it only by assigning EmailAddress.
                NormalizedEmailAddress = value?.DbNormalize();
            }
        }

        [MaxLength(200)]
        public string NormalizedEmailAddress { get; private set; }

        [MaxLength(11)]
        public string Cpf { get; set; }

        /// <summary>
        /// NotMapped keeps these three members out of the database schema, so their values exist
        /// only on the loaded object.
        /// </summary>
        [NotMapped]
        public List<SubscriptionAccess> InheritedSubscriptions { get; set; }

        [NotMapped]
        public Guid? ParentId { get; set; }

        [NotMapped]
        public IEnumerable<string> ParentRootRoles { get; set; }
    }
}
