/*
 * Binds the engine's generic subscription mapper to this site's subscription, application and role
 * types.
 */
using Melsano.Psc.Api;
using Melsano.Psc.Api.Authorization;
using Melsano.Psc.Site.Entities;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Services;

namespace Melsano.Psc.Site.Services;

public class SubscriptionMapper : EngineSubscriptionMapper<Entities.Subscription, Agent, Application, SubscriptionAccess,
	ApplicationKey, AuthorizationData, RootAuthorizationData, EntityTypes, Roles, RootRoles>
{
	/// <summary>
	/// Only delegates to the base, so the specifier, or null, is whatever the base returns.
	/// </summary>
	public override SubscriptionSpecifier? GetSpecifier(object resource)
	{
		return base.GetSpecifier(resource);
	}
}
