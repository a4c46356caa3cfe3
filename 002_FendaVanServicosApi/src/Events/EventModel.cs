using System;

namespace FendaVan.Servicos.Api.Events
{
    /// <summary>
    /// Id is unique only within SubscriptionId, so an event is identified by both.
    /// </summary>
    public class EventModel
    {
        /// <summary>
        /// Unique identifier for the event (Integer becaouse this identifier will only be unique inside a given subscription)
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The subscription that stored this event entry
        /// </summary>
        public Guid SubscriptionId { get; set; }

        /// <summary>
        /// The user that performed the event, if any
        /// </summary>
        public Guid? AgentId { get; set; }

        /// <summary>
        /// When the event was regisitered
        /// </summary>
        public DateTimeOffset Date { get; set; }

        /// <summary>
        /// Type of the event
        /// </summary>
        public EventTypes Type { get; set; }

        /// <summary>
        /// Type of entity which the event relates
        /// </summary>
        public EntityTypes EntityType { get; set; }

        /// <summary>
        /// Identifier of the entities which the event relates
        /// </summary>
        public Guid EntityId { get; set; }

        /// <summary>
        /// Details about the event
        /// </summary>
        public string Details { get; set; }
    }
}
