/*
 * Fixes the engine's generic application key to the site's subscription, application, access and
 * role types, adding no members.
 */
using Melsano.TelreTo.Api;
using Melsano.Spa.Engine.Entities;

namespace Melsano.TelreTo.Site.Entities
{
    public class ApplicationKey : EngineApplicationKey<Subscription, Agent, Application, SubscriptionAccess, EntityTypes, Roles, RootRoles>
    {
    }
}
