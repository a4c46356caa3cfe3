/*
 * Event record typed by EventTypes and EntityTypes that adds a UserAgent string.
 */
using Melsano.Spa.Api.Events;

namespace Melsano.Signer.Api
{
    public class EventModel : EventModel<EventTypes, EntityTypes>
    {
        public string UserAgent { get; set; }
    }
}
