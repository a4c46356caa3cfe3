/*
 * Binds the engine's generic subscription cache to this site's entity, role and event types; all
 * behaviour comes from EngineSubscriptionCache.
 */
using Melsano.Psc.Api;
using Melsano.Psc.Api.Authorization;
using Melsano.Psc.Site.Entities;
using Melsano.Spa.Engine.Services;

namespace Melsano.Psc.Site.Services;

public class SubscriptionCache : EngineSubscriptionCache<EntitiesRepository, AppDbContext, Entities.Subscription, Agent,
	User, Application, SubscriptionAccess, ApplicationKey, AuthorizationData, RootAuthorizationData, EventTypes,
	EntityTypes, Roles, RootRoles>
{
	public SubscriptionCache(IServiceProvider serviceProvider) : base(serviceProvider)
	{
	}
}
