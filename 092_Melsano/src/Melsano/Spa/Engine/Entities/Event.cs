/*
 * Records an event of a given type on an entity, with the acting agent, an optional subscription,
 * the time and the remote address and port. The typed properties (Date, Type, EntityType and
 * SubscriptionSpecifier) are not mapped. The stored columns (DateUtc, TypeCode, EntityTypeCode and
 * SubscriptionId) are computed from them and write back into them, so both views stay in step.
 * Create builds a new event stamped with the current time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Spa.Engine;

namespace Melsano.Spa.Engine.Entities
{
    public class Event<TSubscription, TAgent, TSubscriptionAccess, TEventTypes, TEntityTypes, TRoles, TRootRoles>
        where TSubscription : EngineSubscription, ISubscription
        where TAgent : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
        where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
    {
        [Key]
        public int Id { get; set; }

        public Guid? SubscriptionId { get; set; }

        public TSubscription Subscription { get; set; }

        [NotMapped]
        public SubscriptionSpecifier SubscriptionSpecifier
        {
            // SubscriptionId is nullable, so conversion goes through FromDbSubscriptionId and
            // DbSubscriptionId rather than the normal id used by the subscription access entity.
            get => SubscriptionSpecifier.FromDbSubscriptionId(SubscriptionId);
            set => SubscriptionId = value.DbSubscriptionId;
        }

        public Guid? AgentId { get; set; }

        public TAgent Agent { get; set; }

        [NotMapped]
        public DateTimeOffset Date { get; set; }

        public DateTime DateUtc
        {
            // Only the UTC instant is stored, so the offset is lost. For example, Date 10:00
            // +02:00 is stored as 08:00 and reads back as 08:00 +00:00.
            get => Date.UtcDateTime;
            set => Date = new DateTimeOffset(value, TimeSpan.Zero);
        }

        /// <summary>
        /// The type of event
        /// </summary>
        [NotMapped]
        public TEventTypes Type { get; set; }

        /// <summary>
        /// The type of event
        /// </summary>
        [Required]
        [MaxLength(8)]
        public string TypeCode
        {
            // The code must fit the 8-character column limit.
            get => EnumEncoding.GetCode(Type);
            set => Type = EnumEncoding.GetValue<TEventTypes>(value);
        }

        /// <summary>
        /// Identifer of the entity type
        /// </summary>
        [NotMapped]
        public TEntityTypes EntityType { get; set; }

        /// <summary>
        /// Identifer of the entity type
        /// </summary>
        [Required]
        [MaxLength(3)]
        public string EntityTypeCode
        {
            // The code must fit the 3-character column limit.
            get => EnumEncoding.GetCode(EntityType);
            set => EntityType = EnumEncoding.GetValue<TEntityTypes>(value);
        }

        /// <summary>
        /// Identifer of the affected entity
        /// </summary>
        [Required]
        public Guid EntityId { get; set; }

        /// <summary>
        /// Optional additional details for the event
        /// </summary>
        [MaxLength(1024)]
        public string Details { get; set; }

        [MaxLength(40)]
        public string RemoteIPAddress { get; set; }

        public int? RemotePort { get; set; }

        /// <summary>
        /// A null agent gives a null AgentId. Date uses the local clock, and the subscription
        /// passes through the SubscriptionSpecifier setter into SubscriptionId.
        /// </summary>
        public static Event<TSubscription, TAgent, TSubscriptionAccess, TEventTypes, TEntityTypes, TRoles, TRootRoles> Create(
            TAgent agent, TEventTypes type, TEntityTypes entityType, Guid entityId,
            SubscriptionSpecifier subscription, string details = null, string remoteIPAddress = null, int? remotePort = null) =>
            new Event<TSubscription, TAgent, TSubscriptionAccess, TEventTypes, TEntityTypes, TRoles, TRootRoles>
            {
                AgentId = agent?.Id,
                Type = type,
                EntityType = entityType,
                EntityId = entityId,
                SubscriptionSpecifier = subscription,
                Date = DateTimeOffset.Now,
                Details = details,
                RemoteIPAddress = remoteIPAddress,
                RemotePort = remotePort
            };
    }
}
