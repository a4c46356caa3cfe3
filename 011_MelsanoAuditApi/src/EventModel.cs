/*
 * Engine event model, typed with this API's event and entity kinds.
 */
using Melsano.Audit.Api;
using Melsano.Spa.Api.Events;

namespace Melsano.Audit.Api
{
    public class EventModel : EventModel<EventTypes, EntityTypes>
    {
    }
}
