/*
 * Closes the engine's generic application key type over this site's entity types.
 */
using Melsano.Amplia.Api;
using Melsano.Spa.Engine.Entities;

namespace Melsano.Amplia.Site.Entities
{
	public class ApplicationKey : EngineApplicationKey<Subscription, Agent, Application, SubscriptionAccess, EntityTypes, Roles, RootRoles>
	{
	}
}
