/*
 * Closes the generic event model over local enums and adds an anonymization flag.
 */
using Melsano.Spa.Api.Events;

namespace Melsano.AmpliaRegNg.Api
{
    public class EventModel : EventModel<EventTypes, EntityTypes>
    {
        public bool IsAgentAnonymized { get; set; }
    }
}
