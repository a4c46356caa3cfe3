/*
 * Binds the engine's subscription cache to this site's repository, database context, entity,
 * authorization and role types; the constructor only hands the service provider to the base class.
 */
using System;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Authorization;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Services;

namespace Melsano.Signer.Site.Services;

public class SubscriptionCache : EngineSubscriptionCache<EntitiesRepository, AppDbContext, Subscription, Agent, User, Application, SubscriptionAccess, ApplicationKey, AuthorizationData, RootAuthorizationData, EventTypes, EntityTypes, Roles, RootRoles>
{
	public SubscriptionCache(IServiceProvider serviceProvider) : base(serviceProvider)
	{
	}
}
