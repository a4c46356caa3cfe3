/*
 * Binds the shared event model to this API's event and entity type enums and adds nothing.
 */
using Melsano.Spa.Api.Events;

namespace Melsano.Scanner.Api;

public class EventModel : EventModel<EventTypes,EntityTypes>
{
}
