/*
 * Links an agent to a subscription with a set of roles. The roles are stored as one integer
 * column, RoleFlags, converted through EnumFlags. Roles, SubscriptionSpecifier and ParentRoles are
 * not mapped, so ParentRoles only carries values in memory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Spa.Api;

namespace Melsano.Spa.Engine.Entities
{
    public class EngineSubscriptionAccess<TSubscription, TRoles>
        where TSubscription : EngineSubscription, ISubscription
    {
        [Key]
        public int Id { get; set; }

        public Guid SubscriptionId { get; set; }

        [NotMapped]
        public SubscriptionSpecifier SubscriptionSpecifier
        {
            get => new SubscriptionSpecifier(SubscriptionId);
            // Stores the specifier's NormalSubscriptionId; the getter builds a new specifier from
            // the stored id.
            set => SubscriptionId = value.NormalSubscriptionId;
        }

        public Guid AgentId { get; set; }

        public TSubscription Subscription { get; set; }

        [NotMapped]
        public virtual IEnumerable<TRoles> Roles { get; set; }

        [Required]
        public virtual int RoleFlags
        {
            // Reading packs the current Roles into one integer; writing replaces Roles with the
            // list decoded from that integer, so the two always agree.
            get => EnumFlags.ToFlags(Roles);
            set => Roles = EnumFlags.ToList<TRoles>(value);
        }

        /// <summary>
        /// Used for passing roles from the parent subscription, if necessary
        /// </summary>
        [NotMapped]
        public IEnumerable<string> ParentRoles { get; set; }
    }
}
