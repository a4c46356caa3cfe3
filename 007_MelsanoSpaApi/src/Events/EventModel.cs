/*
 * Records one event: numeric id, subscription, an optional agent id, time, event and entity types,
 * target entity id, free-text details, and the remote IP address with an optional port.
 */
using System;

namespace Melsano.Spa.Api.Events
{
    public class EventModel<TEventTypes,TEntityTypes>
    {
        public int Id { get; set; }
        public Guid SubscriptionId { get; set; }
        public Guid? AgentId { get; set; }
        public DateTimeOffset Date { get; set; }
        public TEventTypes Type { get; set; }
        public TEntityTypes EntityType { get; set; }
        public Guid EntityId { get; set; }
        public string Details { get; set; }
        public string RemoteIPAddress { get; set; }
        public int? RemotePort { get; set; }
    }
}
