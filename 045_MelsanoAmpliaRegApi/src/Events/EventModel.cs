/*
 * Records one event with an integer id, its subscription and date, an optional agent, the event
 * type, the affected entity's type and id, and free-text details.
 */
using System;

namespace Melsano.AmpliaReg.Api.Events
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
        public string Details { get; set; }
    }
}
