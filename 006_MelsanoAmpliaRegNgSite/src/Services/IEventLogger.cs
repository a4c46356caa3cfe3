/*
 * Declares a sink for one recorded event and its data. The event uses the same generic arguments
 * as the event returned by IEntitiesRepository.AddEvent.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Spa.Engine.Entities;

namespace Melsano.AmpliaRegNg.Site.Services;

public interface IEventLogger
{
    void LogEvent(
        Event<Subscription, Agent, SubscriptionAccess, EventTypes, EntityTypes, Roles, RootRoles> ev,
        EventData data);
}
