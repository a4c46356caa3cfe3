/*
 * Records one event: an integer Id, its subscription, the time it occurred, its EventTypes kind,
 * the EntityTypes kind and Guid of the affected entity, and free-text Details. AgentId is
 * nullable, so an event may have no agent.
 */
using System;

namespace Melsano.BStamper.Api.Events
{
    public class EventModel
    {
        public int Id { get; set; }
        public Guid SubscriptionId { get; set; }
        public Guid? AgentId { get; set; }
        public DateTimeOffset Date { get; set; }
        public EventTypes Type { get; set; }
        public EntityTypes EntityType { get; set; }
        public Guid EntityId { get; set; }
        public string? Details { get; set; }
    }
}
