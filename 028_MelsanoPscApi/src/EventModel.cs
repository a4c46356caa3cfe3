/*
 * Closes the generic EventModel over EventTypes and EntityTypes, adding no members.
 */
using Melsano.Spa.Api.Events;

namespace Melsano.Psc.Api
{
    public class EventModel : EventModel<EventTypes, EntityTypes>
    {
    }
}
