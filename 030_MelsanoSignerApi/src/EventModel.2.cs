/*
 * Closes the generic event model over this API's EventTypes and EntityTypes.
 */
using Melsano.Spa.Api.Events;

namespace Melsano.Signer.Api
{
    public class EventModel : EventModel<EventTypes, EntityTypes>
    {

        public EventModel() : base() { }


    }

}
