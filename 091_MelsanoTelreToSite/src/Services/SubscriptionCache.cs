/*
 * Binds the engine's generic subscription cache to this site's repository, context, entity, role
 * and event types; all caching behaviour comes from the base class.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Authorization;
using Melsano.TelreTo.Site.Entities;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Caching.Memory;

namespace Melsano.TelreTo.Site.Services;

public class SubscriptionCache : EngineSubscriptionCache<EntitiesRepository, AppDbContext, Subscription, Agent, User,
	Application, SubscriptionAccess, ApplicationKey, AuthorizationData, RootAuthorizationData, EventTypes, EntityTypes,
	Roles, RootRoles> {
	public SubscriptionCache(IServiceProvider serviceProvider) : base(serviceProvider) {
	}
}
