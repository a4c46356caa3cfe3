/*
 * Binds the engine's application key entity to the site's subscription, agent and role types.
 */
using Melsano.Signer.Api;
using Melsano.Spa.Engine.Entities;

namespace Melsano.Signer.Site.Entities;

public class ApplicationKey : EngineApplicationKey<Subscription, Agent, Application, SubscriptionAccess, EntityTypes, Roles, RootRoles>
{
}
