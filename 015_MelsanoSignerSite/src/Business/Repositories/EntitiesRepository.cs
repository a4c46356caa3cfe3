/*
 * Binds the engine's generic entities repository to this site's context, entity, event and role
 * types, changing only which subscriptions it exposes.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Authorization;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Entities;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Business.Repositories;

public class EntitiesRepository(
	AppDbContext dbContext,
	IOptions<ParentConfig> parentConfig
	) : EngineEntitiesRepository<
		AppDbContext,
		Subscription, Agent, User, Application, SubscriptionAccess, ApplicationKey,
		AuthorizationData, RootAuthorizationData, EventTypes, EntityTypes, Roles, RootRoles>(dbContext, parentConfig)
{

	/// <summary>
	/// Leaves out rows with an OwnerId set, so only subscriptions whose OwnerId is null are
	/// exposed.
	/// </summary>
	public override IQueryable<Subscription> Subscriptions => DbContext.Subscriptions
		.Where(s => !s.OwnerId.HasValue);
}
