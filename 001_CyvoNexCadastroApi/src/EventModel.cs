/*
 * Binds the engine event model to this API's EventTypes and EntityTypes.
 */
namespace CyvoNex.Cadastro.Api
{
    public class EventModel : Melsano.Spa.Api.Events.EventModel<EventTypes, EntityTypes> { }
}
