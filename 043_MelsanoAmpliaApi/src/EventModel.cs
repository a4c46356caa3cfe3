/*
 * Binds the shared generic event model to this API's event and entity types.
 */
using Melsano.Spa.Api.Events;

namespace Melsano.Amplia.Api
{
    public class EventModel : EventModel<EventTypes, EntityTypes>
    {
    }
}
